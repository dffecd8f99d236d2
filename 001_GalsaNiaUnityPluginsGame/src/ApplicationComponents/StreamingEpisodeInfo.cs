/*
 * A variant of the episode record whose content comes in chunks from a streaming chapter loader.
 * FromXml adds the "chunk" attribute to the base parsing. UpdateStatus asks the loader whether
 * that chunk is installed, and while it is not, it records progress and an estimated time when the
 * loader supports them. The language lists are fixed to English and German instead of being read
 * from disk.
 */
using System;
using System.Xml;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class StreamingEpisodeInfo : EpisodeInfo
    {
        #region Fields

        private AbstractStreamingChapterLoader _loader;
        /// <summary>
        /// Stays 0 when the document has no "chunk" attribute, so such an episode is checked
        /// against chunk 0.
        /// </summary>
        private ushort _chunkId;

        #endregion


        #region Creation & Destruction

        public StreamingEpisodeInfo(string id, AbstractStreamingChapterLoader loader) : base(id)
        {
            _loader = loader;
        }

        #endregion


        #region Properties
        public ushort ChunkId { get { return _chunkId; } }

        // Progress & Eta are only valid while Status is Installing
        public int Progress { get; private set; }
        public long Eta { get; private set; }

        #endregion


        public override void FromXml(System.Xml.XmlDocument doc)
        {
            // use the base to parse most attributes from chapters.xml
            base.FromXml(doc);

            // support streaming attribs
            if (doc.DocumentElement.HasAttribute("chunk"))
            {
                // UInt16.Parse throws for text that is not a whole number from 0 to 65535.
                _chunkId = UInt16.Parse(doc.DocumentElement.GetAttribute("chunk"));
                Debug.Log("Assigned " + this.Id + " to Chunk " + _chunkId);
            }
        }

        #region Packaging & Loading
        public override void UpdateStatus(AbstractGameApplication application)
        {
            if (_loader.IsChunkInstalled(_chunkId))
            {
                Status = EpisodeStatus.Installed;
            }
            else
            {
                // Progress and Eta are only written when the loader supports them. Otherwise they
                // keep their last value, which is 0 if never set.
                Status = EpisodeStatus.Installing;

                if (_loader.IsProgressSupported)
                {
                    // The loader's fraction becomes a whole percentage, truncated: 0.457 gives
                    // 45.7, stored as 45.
                    Progress = (int) (100.0 * _loader.GetChunkProgress(_chunkId));
                }

                if (_loader.IsEtaSupported)
                {
                    Eta = _loader.GetChunkEta(_chunkId);
                }
            }

        }
        #endregion

        // we have no language info, yet
        public override void UpdateLanguages(AbstractGameApplication Application)
        {
            // Replaces the directory scan, so HasSpeechLang and HasTextLang succeed only for "en"
            // and "de".
            SpeechLanguages = new string[] { "en", "de" };
            TextLanguages = new string[] { "en", "de" };
        }
    }
}
