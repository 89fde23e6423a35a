/*
 * Extension helpers for Unity vectors and colors, a linear remap, and writing sequences out as
 * text for logging.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio
{
    public static class MethodExtend
    {
        // Both spellings name the same axis.
        public enum CoordinateAxis
        {
            x = 0,
            y = 1,
            z = 2,
            X = x,
            Y = y,
            Z = z
        }

        public static Vector3 ToVector3(this Vector2 v, float z = 0f)
        {
            return new Vector3(v.x, v.y, z);
        }

        /// <summary>
        /// Vector3 is a struct, so v is a copy and the caller must use the returned vector. Any
        /// axis other than x or y writes z.
        /// </summary>
        public static Vector3 SetOneValue(this Vector3 v, CoordinateAxis axis, float value)
        {
            if (axis == CoordinateAxis.x)
                v.x = value;
            else if (axis == CoordinateAxis.y)
                v.y = value;
            else
                v.z = value;
            return v;
        }

        public static Color SetAlpha(this Color c, float alpha)
        {
            c.a = alpha;
            return c;
        }

        public static bool EqualColor(this Color a, Color b)
        {
            // Each channel must differ by less than 0.01: 0.50 and 0.505 match, while 0.50 and
            // 0.52 do not.
            const float tolerance = 0.01f;
            return Mathf.Abs(a.r - b.r) < tolerance && Mathf.Abs(a.g - b.g) < tolerance
                && Mathf.Abs(a.b - b.b) < tolerance && Mathf.Abs(a.a - b.a) < tolerance;
        }

        // Linear remap of value from [inMin, inMax] to [outMin, outMax].
        public static float Mapping(this float value, float inMin, float inMax, float outMin, float outMax)
        {
            // An empty input range would divide by zero, so outMin is returned instead.
            if (inMax == inMin)
                return outMin;
            // There is no clamping: Mapping(5, 0, 10, 100, 200) gives 150, and Mapping(20, 0, 10,
            // 100, 200) gives 300.
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        public static string EnumerableToString<T>(this IEnumerable<T> enumerable, bool multiLine = false)
        {
            if (enumerable == null)
                return "null";
            // Each item is written with ToString, and a null item adds an empty string.
            return string.Join(multiLine ? "\r\n" : ", ", enumerable);
        }

        public static void PrintEnumerable<T>(this IEnumerable<T> enumerable)
        {
            // Called on a null sequence it prints "null", since the extension call is allowed on
            // null.
            Debug.Log("MethodExtend.PrintEnumerable()\r\n" + enumerable.EnumerableToString(true));
        }
    }
}
