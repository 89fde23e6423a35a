// Stand-in for WanzyeeStudio.Json: Json.NET converters that write Unity's vector, quaternion and colour structs
// as {x,y,z(,w)} and {r,g,b,a} objects and read them back.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WanzyeeStudio.Json
{
    /// <summary>
    /// Each subclass lists its field names, and the base class writes and reads a JSON object in
    /// that order. A missing field reads as 0, and a JSON null gives the default struct, or null
    /// when the target is nullable.
    /// </summary>
    public abstract class PartialConverter<T> : JsonConverter where T : struct
    {
        protected abstract string[] Names { get; }
        protected abstract float[] Get(T value);
        protected abstract T Create(float[] values);

        public override bool CanConvert(Type objectType) => objectType == typeof(T) || objectType == typeof(T?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(T) ? (object)default(T) : null;
            }
            JObject obj = JObject.Load(reader);
            float[] values = new float[Names.Length];
            for (int i = 0; i < values.Length; i++)
            {
                JToken token = obj[Names[i]];
                values[i] = token == null ? 0f : token.Value<float>();
            }
            return Create(values);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            float[] values = Get((T)value);
            writer.WriteStartObject();
            for (int i = 0; i < values.Length; i++)
            {
                writer.WritePropertyName(Names[i]);
                writer.WriteValue(values[i]);
            }
            writer.WriteEndObject();
        }
    }

    public class Vector2Converter : PartialConverter<Vector2>
    {
        protected override string[] Names { get { return new[] { "x", "y" }; } }
        protected override float[] Get(Vector2 v) { return new[] { v.x, v.y }; }
        protected override Vector2 Create(float[] f) { return new Vector2(f[0], f[1]); }
    }

    public class Vector3Converter : PartialConverter<Vector3>
    {
        protected override string[] Names { get { return new[] { "x", "y", "z" }; } }
        protected override float[] Get(Vector3 v) { return new[] { v.x, v.y, v.z }; }
        protected override Vector3 Create(float[] f) { return new Vector3(f[0], f[1], f[2]); }
    }

    public class QuaternionConverter : PartialConverter<Quaternion>
    {
        protected override string[] Names { get { return new[] { "x", "y", "z", "w" }; } }
        protected override float[] Get(Quaternion q) { return new[] { q.x, q.y, q.z, q.w }; }
        protected override Quaternion Create(float[] f) { return new Quaternion(f[0], f[1], f[2], f[3]); }
    }

    public class ColorConverter : PartialConverter<Color>
    {
        protected override string[] Names { get { return new[] { "r", "g", "b", "a" }; } }
        protected override float[] Get(Color c) { return new[] { c.r, c.g, c.b, c.a }; }
        protected override Color Create(float[] f) { return new Color(f[0], f[1], f[2], f[3]); }
    }
}
