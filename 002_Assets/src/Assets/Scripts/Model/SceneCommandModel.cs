/*
 * Models a scene command as a type plus parameters, serialized with Newtonsoft and rendered as
 * readable text based on the type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PanoramaVideoDemo.Model
{
    [Serializable]
    public class SceneCommandModel
    {
        /// <summary>
        /// Parameters start as a new object with an empty target entry, so GetReadableParameter
        /// reaches a non-null target unless parameters is later set to null.
        /// </summary>
        public SceneCommandModel(CommandType _type)
        {
            type = _type;
            parameters = new SceneCommandParameterModel();
        }

        /// <summary>
        /// JsonProperty lets the serializer set the private setter; the converter writes the enum
        /// as its name, not its number.
        /// </summary>
        [JsonProperty()]
        [JsonConverter(typeof(StringEnumConverter))]
        public CommandType type { get; private set; }

        [JsonProperty()]
        public SceneCommandParameterModel parameters { get; set; }

        // Extracted directly from (scene command) parameters. not from command type.
        public string GetReadableParameter()
        {
            return this.parameters.ToString(this.type);
        }
    }

    [Serializable]
    public class SceneCommandParameterModel
    {
        public SceneCommandParameterModel()
        {
            targetSceneEntry = new TargetSceneEntryModel();
        }

        #region Concret Command Data

        public TargetSceneEntryModel targetSceneEntry { get; set; }

        #endregion

        #region Temporary data

        // from endSceneCommand
        public int audioVolume { get; set; }

        #endregion

        #region Utility

        /// <summary>
        /// Only back, home, previous and forward give text, e.g. target scene 3 with default start
        /// gives id=3 targetSceneStartTimeMs=0; other types give an empty string.
        /// </summary>
        public string ToString(CommandType cType)
        {
            switch (cType)
            {
                case CommandType.back:
                case CommandType.home:
                case CommandType.previous:
                case CommandType.forward:
                    return $"id={this.targetSceneEntry.targetSceneId} targetSceneStartTimeMs={this.targetSceneEntry.targetSceneStartTimeMs}";

                default:
                    return string.Empty;
            }
        }

        #endregion
    }
}
