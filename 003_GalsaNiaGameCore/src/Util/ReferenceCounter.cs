/*
 * Keeps process-wide diagnostic tallies per type in static dictionaries shared by all callers. One
 * dictionary holds a running count and the other holds a list of identifier strings. Report
 * formats both as text.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace GalsaNia.Game.Core.Util
{
	public static class ReferenceCounter
	{
        private static Dictionary<Type, int> refCounts = new Dictionary<Type, int>();
        private static Dictionary<Type, List<string>> detailedRefCounts = new Dictionary<Type, List<string>>();

		public static void AddReference(Type t, int count = 1)
		{
            if (refCounts.ContainsKey(t))
            {
                refCounts[t] += count;
                return;
            }
            refCounts.Add(t, count);
		}

        public static void AddDetailedReference(Type t, string identifier)
        {
            if (!detailedRefCounts.ContainsKey(t))
            {
                detailedRefCounts.Add(t, new List<string>());
            }
            detailedRefCounts[t].Add(identifier);
        }

		public static void RemoveReference(Type t, int count = 1)
		{
            // A type that was never added is ignored. There is no lower bound, so adding 1 and
            // then removing 2 leaves -1.
            if (refCounts.ContainsKey(t))
            {
                refCounts[t] -= count;
            }
		}

        public static void RemoveDetailedReference(Type t, string identifier)
        {
            if (detailedRefCounts.ContainsKey(t))
            {
                // List.Remove drops only the first equal identifier, so one added twice needs two
                // removals. An emptied list stays in place and still prints its heading in the
                // detailed report.
                detailedRefCounts[t].Remove(identifier);
            }
        }

        public static string Report(bool details = false)
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("### references ###");
            foreach (KeyValuePair<Type, int> pair in refCounts)
            {
                s.AppendLine(pair.Key + " -> " + pair.Value);
            }

            s.AppendLine();

            // Counts are always reported; the per-type identifier lists are appended only when
            // details is set.
            if (details)
            {
                foreach (KeyValuePair<Type, List<string>> pair in detailedRefCounts)
                {
                    s.AppendLine("## " + pair.Key + " ##");
                    foreach (string item in pair.Value)
                    {
                        s.AppendLine(" * " + item);
                    }
                    s.AppendLine();
                }
            }

            return s.ToString();
        }
	}
}
