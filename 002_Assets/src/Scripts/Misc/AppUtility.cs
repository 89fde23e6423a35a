/*
 * Small static helpers for the app: case-insensitive enum parsing with a fallback, API quality
 * keys to the quality enum, megabyte sizes rounded up, a URL's root, dictionary logging, reloaded
 * JSON objects back to typed values, and horizontal-to-vertical field of view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo
{
    public static class AppUtility
    {
        // null, empty and unknown strings give the default value
        public static T ParseStringToEnum<T>(string value, T defaultValue) where T : struct
        {
            T result;
            // IsDefined is needed because TryParse also accepts numeric text such as "99", which
            // parses to a value that no member has.
            if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return defaultValue;
        }

        // API quality keys: raw, 4k, 3k, fullHD, HD
        public static MediaSourceQualityType ConvertStrToMediaQuality(string quality, MediaSourceQualityType defaultValue)
        {
            // The key is looked up with a "type_" prefix, so "HD" becomes "type_HD"; a null key
            // still gives a non-empty string, so only the enum lookup decides on the default.
            return ParseStringToEnum("type_" + quality, defaultValue);
        }

        public static int GetMBIntFromFloat(float sizeMB)
        {
            // Rounds up, so 0.1 MB reports as 1 and 2.0 as 2; -0.5 gives 0.
            return Mathf.CeilToInt(sizeMB);
        }

        public static string GetUrlRoot(string url)
        {
            Uri uri;
            // Authority keeps the scheme, host and an explicit port and drops path and query;
            // relative or malformed text gives an empty string.
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.GetLeftPart(UriPartial.Authority) : string.Empty;
        }

        public static void PrintDictLog(string title, Dictionary<string, string> dict)
        {
            StringBuilder sb = new StringBuilder(title);
            foreach (var pair in dict)
            {
                sb.Append("\r\n").Append(pair.Key).Append(" = ").Append(pair.Value);
            }
            Debug.Log(sb.ToString());
        }

        // the object itself, or a JObject (data reloaded from disk) converted to T
        public static T JObjectToObject<T>(this object obj)
        {
            JObject jObject = obj as JObject;
            // A value that is neither a JObject nor a T fails the cast with InvalidCastException.
            return jObject != null ? jObject.ToObject<T>() : (T)obj;
        }

        public static int CalculateVerticalFOV(int horizontalFOV, float aspect)
        {
            // Works from half angles: 2·atan(tan(h/2)/aspect). For 90° at aspect 16/9, tan 45° =
            // 1, atan(0.5625) ≈ 29.36°, doubled ≈ 58.7, rounded to 59.
            float halfRad = horizontalFOV * Mathf.Deg2Rad / 2f;
            return Mathf.RoundToInt(2f * Mathf.Atan2(Mathf.Tan(halfRad), aspect) * Mathf.Rad2Deg);
        }
    }
}
