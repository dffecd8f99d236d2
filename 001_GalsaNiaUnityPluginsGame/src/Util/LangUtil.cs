/*
 * Reads a language manifest XML and answers which language ids to use for speech and for text. The
 * constructor loads langs/lang elements, each with an id attribute, an optional speech attribute
 * and identifier children holding integers. Any speech attribute marks the language as voiced,
 * whatever its value. The lookups match a system language number against those integers and return
 * the first matching id or a fallback. If the manifest file does not exist, the list stays empty
 * and every lookup returns its fallback.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class LangUtil
    {
        private List<LangInfo> _languages = new List<LangInfo>();

        public LangUtil(string manifestFilename)
        {
            if (System.IO.File.Exists(manifestFilename))
            {
                var xmlDoc = new XmlDocument();
                // With no resolver, external resources referenced by the manifest are not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                using (var sr = File.OpenText(manifestFilename))
                {
                    xmlDoc.Load(sr);
                    sr.Close();
                }
                foreach (XmlElement lang in xmlDoc.SelectNodes("langs/lang"))
                {
                    var info = new LangInfo();
                    info.id = lang.GetAttribute("id");
                    info.speech = lang.HasAttribute("speech");
                    foreach (XmlElement p in lang.SelectNodes("identifier"))
                    {
                        // int.Parse throws on non-numeric text, which ends the constructor with an
                        // exception.
                        info.identifiers.Add(int.Parse(p.InnerText));
                    }
                    _languages.Add(info);
                }
            }
        }

        public string GetSpeechDefault(int systemLang, string fallback = "en")
        {
            // Find returns the first match in manifest order, so when two entries share an
            // identifier the earlier one wins.
            var info =  _languages.Find(i => i.speech && i.identifiers.Contains(systemLang));
            if (info != null) return info.id;

            return fallback;
        }

        public string GetTextDefault(int systemLang, string fallback = "en")
        {
            var info = _languages.Find(i => i.identifiers.Contains(systemLang));
            if (info != null) return info.id;

            return fallback;
        }

        public string[] GetAllSpeech()
        {
            List<string> langs = new List<string>();
            // "en" is always listed first, whatever the manifest holds; a manifest entry with id
            // en is then listed a second time.
            langs.Add("en");
            foreach (var l in _languages)
            {
                if(l.speech)
                    langs.Add(l.id);
            }
            return langs.ToArray();
        }
        public string[] GetAllText()
        {
            List<string> langs = new List<string>();
            langs.Add("en");
            foreach (var l in _languages)
            {
                langs.Add(l.id);
            }
            // Unlike the speech list, the text list ends with Config.OFF_VALUE.
            langs.Add(Config.OFF_VALUE);
            return langs.ToArray();
        }

        class LangInfo
        {
            public string id;
            public bool speech;
            public List<int> identifiers = new List<int>();
        }
    }
}
