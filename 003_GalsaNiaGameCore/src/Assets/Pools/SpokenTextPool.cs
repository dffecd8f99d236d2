/*
 * Reads spoken texts from either the semicolon-separated CSV form or XML elements; both give a
 * text with a speaker reference, speech file id and content. CSV rows go straight to AddAsset, so
 * they get no BindLogic or OnAssetRead, while XML elements pass through AssetPool.FromXml, which
 * sets the id.
 */
using System.IO;
using System.Xml;
using LumenWorks.Framework.IO.Csv;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The texts characters speak: spokentexts.csv with the rows "id;speaker;speechfile;text" (no
    /// header; an empty speech file means no recording), or
    /// &lt;asset id="spk_hello" speaker="char_hero" speechfile="hello"&gt;Hello.&lt;/asset&gt;.
    /// </summary>
    public class SpokenTextPool : AssetPool<SpokenTextAsset>
    {
        public SpokenTextPool(string name)
            : base(name)
        {
        }

        public override bool FromCsv(TextReader reader, bool global)
        {
            // The false argument makes the first row data, not a header.
            using (CsvReader csv = new CsvReader(reader, false, ';'))
            {
                foreach (string[] fields in csv)
                {
                    if (fields.Length != 4)
                    {
                        GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Warning, "pool '" + Name + "': row without 4 fields left out");
                        continue;
                    }
                    SpokenTextAsset text = new SpokenTextAsset();
                    text.Id = fields[0];
                    text.Speaker = new AssetReference(fields[1]);
                    text.SpeechFileId = fields[2];
                    text.Content = fields[3];
                    // A row that AddAsset refuses, for an empty id or a global id already taken,
                    // is skipped without stopping the file.
                    AddAsset(text, global);
                }
            }
            return true;
        }

        protected override SpokenTextAsset CreateAsset(XmlElement element)
        {
            SpokenTextAsset text = new SpokenTextAsset();
            text.Speaker = new AssetReference(element.GetAttribute("speaker"));
            text.SpeechFileId = element.GetAttribute("speechfile");
            // InnerText joins the text of every descendant node, dropping any inner markup.
            text.Content = element.InnerText;
            return text;
        }
    }
}
