/*
 * Lets text assets be overridden from a semicolon-separated CSV file. LoadOverrideFile replaces
 * the whole table with id-to-text pairs taken from the first two columns. GetContent returns an
 * asset's override when one exists and its own content otherwise.
 */
using System.IO;
using System.Collections.Generic;

using LumenWorks.Framework.IO.Csv;

using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Util
{
    public static class TextContentProvider
    {
        private static Dictionary<string, string> table = new Dictionary<string, string>();

        public static void LoadOverrideFile(string filename)
        {
            table.Clear();
            TextReader r = File.OpenText(filename);
            // The false argument means the first row is read as data, not as a header.
            CsvReader csv = new CsvReader(r, false, ';');
            while (csv.ReadNextRecord())
            {
                // When an id repeats, the first row wins and later rows are ignored.
                if (!table.ContainsKey(csv[0]))
                {
                    table.Add(csv[0], csv[1]);
                }
            }
            r.Close();
        }

        public static string GetContent(TextAsset asset)
        {
            if (table.ContainsKey(asset.Id))
            {
                return table[asset.Id];
            }
            return asset.Content;
        }
    }
}
