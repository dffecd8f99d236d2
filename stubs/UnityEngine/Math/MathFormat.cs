// Stand-in for the Unity engine: shared number formatting for the ToString of the math types.
using System.Globalization;

namespace UnityEngine
{
    internal static class MathFormat
    {
        /// <summary>
        /// Formats with the invariant culture; a value that rounds to zero prints without a minus
        /// sign ("0.0", not "-0.0"), as on Unity's runtime.
        /// </summary>
        internal static string F(float value, string format)
        {
            string s = value.ToString(format, CultureInfo.InvariantCulture);
            if (s.Length > 1 && s[0] == '-' && s.TrimStart('-').Trim('0', '.').Length == 0)
            {
                s = s.Substring(1);
            }
            return s;
        }
    }
}
