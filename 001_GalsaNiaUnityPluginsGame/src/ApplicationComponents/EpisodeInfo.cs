/*
 * Holds the metadata of one episode. FromXml reads the episode's attributes and its ordered
 * chapter list from the document's root element. UpdateStatus sets Status from the application
 * config. UpdateLanguages scans the episode's language directory to fill SpeechLanguages and
 * TextLanguages. Chapters is an empty array from construction, so chapter lookups work before
 * parsing. The two language arrays stay unset until UpdateLanguages runs, so it must run before
 * HasSpeechLang, and before HasTextLang for any language other than "de".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Describes an installed episode
    /// </summary>
    public class EpisodeInfo
    {
        public string Id { get; private set; }
        public bool Locked { get; private set; }
        public string NextEpisode { get; set; }
        public string Version { get; private set; }
        public virtual EpisodeStatus Status { get; set; }

        public ChapterInfo[] Chapters { get; private set; }
        public string[] SpeechLanguages { get; protected set; }
        public string[] TextLanguages { get; protected set; }

        /// <summary>
        /// Only Id, Locked, NextEpisode and Chapters get values here. Version, Status and both
        /// language arrays keep their defaults until FromXml, UpdateStatus and UpdateLanguages run.
        /// </summary>
        public EpisodeInfo(string id)
        {
            this.Id = id;
            this.Locked = false;
            this.NextEpisode = "";
            this.Chapters = new ChapterInfo[0];
        }

        /// <summary>
        /// Returns null when no chapter has this name. Chapters stays empty until FromXml has run.
        /// </summary>
        public ChapterInfo GetChapterByName(string name)
        {
            return Array.Find(this.Chapters, c => c.ChapterName == name);
        }


        #region Packaging & Loading

        public virtual void FromXml(XmlDocument doc)
        {
            XmlElement xml = doc.DocumentElement;
            xml.SelectSingleNode("chapters");

            if (xml.HasAttribute("next"))
            {
                this.NextEpisode = xml.GetAttribute("next");
            }
            if (xml.HasAttribute("locked"))
            {
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace. Any other value throws a FormatException and ends the parse before
                // chapters are read.
                this.Locked = bool.Parse(xml.GetAttribute("locked"));
            }

            if (xml.HasAttribute("version"))
            {
                this.Version = xml.GetAttribute("version");
            }

            List<ChapterInfo> chapters = new List<ChapterInfo>();

            // The path is relative to the root element. Chapters keep their document order, and
            // TryGetNextChapter relies on that order. Each chapter element parses itself through
            // ChapterInfo.FromXml.
            foreach (XmlElement chapterXml in xml.SelectNodes("chapters/chapter"))
            {
                ChapterInfo chapter = new ChapterInfo();
                chapter.FromXml(chapterXml);
                chapters.Add(chapter);
            }
            this.Chapters = chapters.ToArray();
        }
        #endregion

        public virtual void UpdateStatus(AbstractGameApplication application)
        {
            // Only two outcomes are set here, Installed or Unavailable, decided solely by the
            // config's availability check for this Id.
            if (application.Config.IsEpisodeAvailable(Id))
            {
                Debug.Log("episode '" + this.Id + "' is now available!");
                Status = EpisodeStatus.Installed;
            }
            else
            {
                Status = EpisodeStatus.Unavailable;
                Debug.Log("episode '" + this.Id + "' is not available!");
            }
        }

        public virtual bool TryGetNextChapter(string currentChapterName, out ChapterInfo nextChapter)
        {
            // FindIndex returns -1 for an unknown name, so the first chapter is returned. For
            // chapters [a, b, c]: "b" gives index 1 and returns c; "c" gives 3, which is not below
            // 3, so the result is false; "x" gives index 0 and returns a.
            int chapterIndex = Array.FindIndex(Chapters, chapter => chapter.ChapterName == currentChapterName);

            if (chapterIndex + 1 < Chapters.Length)
            {
                nextChapter = Chapters[chapterIndex + 1];
                return true;
            }
            else
            {
                nextChapter = null;
                return false;
            }
        }

        public virtual void UpdateLanguages(AbstractGameApplication Application)
        {
            List<string> speechLang = new List<string>();
            List<string> textLang = new List<string>();

            // Each subdirectory of the language path counts as one language code, named after the
            // directory. It is a speech language if it holds a "speech" folder and a text language
            // if it holds a "text" folder; one directory can be both.
            string langPath = PathUtil.GetEpisodeLangPath(this.Id);
            DirectoryInfo dirInfo = new DirectoryInfo(langPath);

            if (dirInfo.Exists)
            {
                foreach (DirectoryInfo langDir in dirInfo.GetDirectories())
                {
                    if (Directory.Exists(PathUtil.CombinePath(langDir.FullName, "speech")))
                    {
                        speechLang.Add(langDir.Name);
                    }

                    if (Directory.Exists(PathUtil.CombinePath(langDir.FullName, "text")))
                    {
                        textLang.Add(langDir.Name);
                    }
                }
            }

            // Both arrays are replaced even when the language directory is missing. In that case
            // they become empty, not null.
            this.SpeechLanguages = speechLang.ToArray();
            this.TextLanguages = textLang.ToArray();
        }

        internal bool HasSpeechLang(string lang)
        {
            if (this.SpeechLanguages.Length == 0)
            {
                return false;
            }

            return Array.Exists(this.SpeechLanguages, l => l == lang);
        }

        internal bool HasTextLang(string lang)
        {
            // keine prüfung und default für deutsch verwenden
            if (lang == "de")
            {
                return true;
            }

            if (this.TextLanguages.Length == 0)
            {
                return false;
            }

            return Array.Exists(this.TextLanguages, l => l == lang);
        }

    }
}
