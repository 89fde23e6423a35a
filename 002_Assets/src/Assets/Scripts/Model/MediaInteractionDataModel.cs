/*
 * Describes one interactive scene item: a type string, a placement (2D position, size, rotation,
 * distance), an optional time window and free-form extra data. Only the typed constructor creates
 * the placement and dictionary, so SetPhysicData needs it first. The parameterless one leaves all
 * members null.
 */
namespace PanoramaVideoDemo.Model
{
    using System.Collections.Generic;
    using UnityEngine;
    using Newtonsoft.Json;

    public class MediaInteractionDataModel
    {
        [JsonProperty()]
        public PhysicData miPhysicData;
        [JsonProperty()]
        public TimeData miTimeData;
        public Dictionary<string, object> miAdditionalData;

        public MediaInteractionDataModel() { }

        public MediaInteractionDataModel(string _type)
        {
            this.miType = _type;
            this.miPhysicData = new PhysicData();
            this.miPhysicData.rotation = Quaternion.identity;
            this.miAdditionalData = new Dictionary<string, object>();
        }

        /// <summary>
        /// The private setter keeps the type fixed after construction, while JsonProperty still
        /// lets Newtonsoft.Json set it.
        /// </summary>
        [JsonProperty()]
        public string miType { get; private set; }

        public void SetPhysicData(Vector2 newPos, Vector3 newSize, float newDis, Quaternion? newQuaternion = null)
        {
            miPhysicData.position = newPos;
            // A null rotation falls back to identity, matching the constructor's default.
            miPhysicData.rotation = newQuaternion ?? Quaternion.identity;
            miPhysicData.size = newSize;
            miPhysicData.distance = newDis;
        }

        /// <summary>
        /// Replaces any earlier time data and derives its duration at once.
        /// </summary>
        public void CreateTimeData(int startMs, int endMs, bool isRelated = false)
        {
            miTimeData = new TimeData();
            miTimeData.startTimeMS = startMs;
            miTimeData.endTimeMS = endMs;
            miTimeData.isRelatedTime = isRelated;
            miTimeData.AutoSetDuration();
        }

        public class PhysicData
        {
            public Vector2 position;
            public Vector3 size;
            public Quaternion rotation;
            public float distance;

            public PhysicData() { }
        }

        public class TimeData
        {
            public int startTimeMS;
            public int endTimeMS;
            public int durationMS;
            public bool isRelatedTime;

            public TimeData()
            {
            }

            /// <summary>
            /// Start 1000 and end 3500 give 2500; an end before the start, such as 500, clamps to
            /// 0.
            /// </summary>
            public void AutoSetDuration()
            {
                durationMS = endTimeMS - startTimeMS;
                if (durationMS < 0) durationMS = 0; // prevent negative duration
            }
        }
    }
}
