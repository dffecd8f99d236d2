/*
 * Loads chapters from episodes that may still be installing in chunks. If the requested episode
 * reports Installing, LoadChapterAsync shows the busy indicator, moves that episode's chunk to the
 * front and polls its status before handing over to the base loader. CancelLoadChapterAsync can
 * end that wait, and then nothing is loaded and the loaded references are cleared. Subclasses
 * supply the chunk queries for installed state, ETA, progress and prioritizing.
 */
using System.Collections;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public abstract class AbstractStreamingChapterLoader : ChapterLoader
    {

        protected const ushort CHUNKS_LENGTH = 5;

        public StreamingEpisodeInfo LoadedStreamingEpisode { get; private set; }
        public bool IsInstalling { get { return LoadedStreamingEpisode != null && LoadedStreamingEpisode.Status == EpisodeStatus.Installing; } }
        
        private bool _cancel;

        public abstract bool IsChunkInstalled(ushort chunkId);
        public abstract bool IsEtaSupported { get; }
        public abstract long GetChunkEta(ushort chunkId);
        public abstract bool IsProgressSupported { get; }
        public abstract double GetChunkProgress(ushort chunkId);
        public abstract void PrioritizeChunk(ushort chunkId);

        public AbstractStreamingChapterLoader(AbstractGameApplication application)
            : base(application)
        {
        }

        protected override void LoadEpisodesInfo()
        {
            base.LoadEpisodesInfo();
        }

        /// <summary>
        /// Makes the base class create StreamingEpisodeInfo objects, so the cast in
        /// LoadChapterAsync succeeds for them; for any other info type the cast gives null and the
        /// install wait is skipped.
        /// </summary>
        protected override EpisodeInfo InstantiateEpisodeInfo(string episodeId) 
        {
            return new StreamingEpisodeInfo(episodeId, this);
        }

        public override IEnumerator LoadChapterAsync(string episode, string chapter)
        {
            LoadedStreamingEpisode = GetEpisodeInfo(episode) as StreamingEpisodeInfo;
            // Reset on each call so that a cancel requested during an earlier load doesn't abort
            // this one.
            _cancel = false;

            // Handle (re)loading when episode is being installed.
            if (LoadedStreamingEpisode != null && LoadedStreamingEpisode.Status == EpisodeStatus.Installing)
            {
                Application.BusyView.Show(BusyView.Cause.Installing);
                PrioritizeChunk(LoadedStreamingEpisode.ChunkId);

                // Status is refreshed every 1000 ms, so a cancel or a finished install is noticed
                // within about a second.
                while (!_cancel && LoadedStreamingEpisode.Status == EpisodeStatus.Installing)
                {
                    LoadedStreamingEpisode.UpdateStatus(Application);
                    yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(1000));
                }
                
                Application.BusyView.Hide(BusyView.Cause.Installing);
                yield return Application.RunAsync(CoroutineHelper.WaitForMiliseconds(500));
            }

            if (_cancel)
            {
                LoadedChapter = null;
                LoadedEpisode = null;
                LoadedStreamingEpisode = null;
            } else {
                // The base enumerator is stepped by hand and each value it yields is passed on, so
                // the caller's coroutine waits on the same things the base load waits on.
                IEnumerator op = base.LoadChapterAsync(episode, chapter);
                while (op.MoveNext()) 
                {
                    yield return op.Current;
                }
            }            
        }

        public override void UnloadEpisode(EpisodeInfo oldEpisode = null)
        {
            base.UnloadEpisode(oldEpisode);
            // A null argument unloads everything, so the streaming reference is cleared too;
            // otherwise it is cleared only when it is the episode being unloaded.
            if (oldEpisode == null || LoadedStreamingEpisode == oldEpisode)
            {
                LoadedStreamingEpisode = null;
            }
        }

        /// <summary>
        /// Returns true only while the loaded episode is installing. The polling loop in
        /// LoadChapterAsync reads the flag and then clears the loaded chapter and episodes instead
        /// of loading.
        /// </summary>
        public bool CancelLoadChapterAsync() {
            if (IsInstalling)
            {
                _cancel = true;
                return true;
            }
            return false;
        }
    }
}
