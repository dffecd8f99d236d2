/*
 * Fills the pool with text assets, either from a semicolon-separated CSV where each row gives an
 * id and a text, or from an XML element whose inner text becomes the content; both paths build a
 * TextAsset that the base pool then keeps.
 */
using System.IO;
using System.Xml;
using LumenWorks.Framework.IO.Csv;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The chapter's texts: texts.csv with the rows "id;text" (no header; a text holding ';' is
    /// put in double quotes), or &lt;asset id="txt_door"&gt;The door.&lt;/asset&gt;.
    /// </summary>
    public class TextPool : AssetPool<TextAsset>
    {
        public TextPool(string name)
            : base(name)
        {
        }

        public override bool FromCsv(TextReader reader, bool global)
        {
            // The false argument means the file has no header row, so its first line is read as
            // data.
            using (CsvReader csv = new CsvReader(reader, false, ';'))
            {
                foreach (string[] fields in csv)
                {
                    // A row with fewer or more than two fields is logged and skipped, so one bad
                    // row does not stop the remaining rows.
                    if (fields.Length != 2)
                    {
                        GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "pool '" + Name + "': row without 2 fields left out");
                        continue;
                    }
                    TextAsset text = new TextAsset();
                    text.Id = fields[0];
                    text.Content = fields[1];
                    AddAsset(text, global);
                }
            }
            // True is returned even when rows were left out.
            return true;
        }

        protected override TextAsset CreateAsset(XmlElement element)
        {
            TextAsset text = new TextAsset();
            text.Content = element.InnerText;
            return text;
        }
    }
}
