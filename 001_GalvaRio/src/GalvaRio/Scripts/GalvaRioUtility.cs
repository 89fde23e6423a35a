/*
 * Static helpers for paths, URL checks, cache file names, color strings and list shuffling.
 * RandomizeList draws from one shared Random created once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace GalvaRio
{
    public static class GalvaRioUtility
    {
        private static System.Random random = new System.Random();

        public static string PathCombiner(params string[] parts)
        {
            // Path.Combine drops earlier parts when a later one is rooted, so ("a", "/b") gives
            // "/b".
            return Path.Combine(parts);
        }

        // Joins with "/" (Resources paths, streamingAssetsPath).
        public static string UnityPathCombiner(string path1, string path2)
        {
            // Exactly one slash joins the parts, so "Data/" and "/img.png" give "Data/img.png"; a
            // null part throws.
            return path1.TrimEnd('/') + "/" + path2.TrimStart('/');
        }

        // http(s)://, file:// or a rooted local path.
        public static bool IsUrlValid(this string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            Uri uri;
            // Absolute URIs with any other scheme are rejected rather than tried as paths.
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFile;
            // Strings that aren't absolute URIs pass only as rooted paths without invalid path
            // characters.
            return url.IndexOfAny(Path.GetInvalidPathChars()) < 0 && Path.IsPathRooted(url);
        }

        // File system safe cache name of the url (md5 of the url), keeping the url's extension.
        public static string GetFileNameFromUrl(string url, bool keepFileName)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "").ToLowerInvariant()
                    + Path.GetExtension(url.Split('?', '#')[0]);
        }

        // "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA" to Color; white when not parsable.
        public static Color ParseHtmlString(string htmlColor)
        {
            string hex = htmlColor == null ? string.Empty : htmlColor.Trim().TrimStart('#');
            // Shorthand doubles each digit, so "#F08" becomes "FF0088".
            if (hex.Length == 3 || hex.Length == 4)
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in hex)
                    sb.Append(c).Append(c);
                hex = sb.ToString();
            }
            uint value;
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                Debug.LogWarning("GalvaRioUtility.ParseHtmlString() invalid color: " + htmlColor);
                return Color.white;
            }
            // Six digits get an opaque alpha: 0xFF0088 becomes 0xFF0088FF, which gives red 1,
            // green 0, blue 136/255 and alpha 1.
            if (hex.Length == 6)
                value = (value << 8) | 0xFF;
            return new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        }

        public static void RandomizeList<T>(List<T> list)
        {
            // Fisher–Yates: each position, from the end down, swaps with a random index at or
            // below it. Lists of 0 or 1 items stay unchanged.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }
}
