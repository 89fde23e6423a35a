/*
 * Converts a flat JSON object into a Unity WWWForm during deserialization, so a request body can
 * be built from JSON. First-level arrays become repeated fields with [] appended to the name, and
 * other values are added as their text. Writing is disabled, so the serializer never calls
 * WriteJson.
 */
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Linq;


namespace GalvaRio.Network {
    /// <summary>
    /// 这个类在上传时可以自动把含有一级数组的参数自动填充进WWWForm中，能处理逗号分割的参数。
    /// </summary>
    public class JsonToWWWFormConverter : JsonConverter {

        public JsonToWWWFormConverter() { }

        public override bool CanConvert(Type objectType) {
            if(objectType == typeof(WWWForm)) return true; else return false;
        }

        public override bool CanWrite {
            get {
                return false;
            }
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {

            // 情况1：json格式在传递时不是一级结构则很简单。

            // 情况2：json格式在传递时含有一级数组则麻烦一些。
            //{
            //  "base": "abc",
            //  "key": [
            //    "item1",
            //    "item2",
            //    "item3"
            //  ],
            //"userId": ""
            //}
            WWWForm result = new WWWForm();
            var jtoken = JToken.ReadFrom(reader);
            // Each top-level property becomes one or more fields. Example: key ["item1","item2"]
            // yields two fields named key[], with values item1 and item2.
            foreach(JProperty item in jtoken) {
                if(item.Value.Type == JTokenType.Array) {
                    // 往[]里面加值的格式不是常见的写法。
                    var array = (JArray)item.Value;
                    foreach(var subitem in array) {
                        // String items are added as their raw text; other items are written as
                        // compact JSON with surrounding quotes trimmed.
                        result.AddField(item.Name + "[]", subitem.Type == JTokenType.String ? (string)subitem : subitem.ToString(Formatting.None).Trim('"'));
                    }
                } else {
                    result.AddField(item.Name, item.Value.ToString());
                }
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        }
    }
}
