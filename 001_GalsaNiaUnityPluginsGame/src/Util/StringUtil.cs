/*
 * String extension methods that split text at spaces or wrap it with newlines for display.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
    static class StringUtil
    {
        /// <summary>
        /// Splits at the first space at or after the middle; e.g. "hello big world" gives "hello
        /// big" and "world". When there is no such space, the second part is "".
        /// </summary>
        public static string[] SplitHalf(this string str)
        {
            var result = new string[2];
            var i = str.Length / 2;
            while (i < str.Length && str[i] != ' ')
                i++;

            result[0] = str.Substring(0, i);
            result[1] = i < str.Length ? str.Substring(i + 1) : "";

            return result;
        }

        /// <summary>
        /// Example: "aa bb cc dd" with times 2 starts scanning at index 5 and splits there into "aa
        /// bb". It then jumps ahead by another length/times, which leaves "cc dd" for the last
        /// slot.
        /// </summary>
        public static string[] SplitXWays(this string str, int times)
        {
            var result = new string[times];
            var k = 0;
            var j = 0;
            var c = str.Length / times;
            for (var i = c; i < str.Length; i++)
            {
                if (str[i] != ' ') continue;
                result[k++] = str.Substring(j, i - j);
                j = i + 1;
                i = i + str.Length / times;
            }
            result[k] = str.Substring(j);
            return result;
        }

        public static string InsertNewlines(this string str, int maxCharacters, bool equal = true)
        {
            // With equal set, the line width is evened out: a length of 30 and a max of 10 give
            // 30/(3+1) = 7 characters as the target per line.
            if (equal)
                maxCharacters = str.Length/((int) Math.Round(((float) str.Length/maxCharacters))+1);
                
            var restStr = str;
            var resultStr = "";
            while (restStr.Length > maxCharacters)
            {
                // Breaks at the first space at or after the target width; with no space left, the
                // rest stays as one line. The space left at the front is trimmed on the next pass.
                var idx = restStr.IndexOf(' ', Math.Max(maxCharacters, 1));
                if (idx < 0) idx = restStr.Length;
                resultStr += restStr.Substring(0, idx).Trim() + "\n";
                restStr = restStr.Remove(0, idx);
            }
            resultStr += restStr.Trim();
            return resultStr;
        }
    }
}
