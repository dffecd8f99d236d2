/*
 * Collects animation names reported as lazily loaded, lists them in a scrollable debug page and
 * appends each new name to a log file. LogAnimation is the entry point, reachable through the
 * static Instance, and it handles a name only the first time it appears. Each entry is preceded by
 * episode, chapter, scene and sequence headers, each written only when its value differs from the
 * one last written, so the file reads as nested sections. The file is opened and closed for each
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using System.IO;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    /// <summary>
    /// Debug mode to list all lazy loaded animations.
    /// </summary>
    public class LazyAnimationMode : DebugMode
    {
        #region members

        /// <summary>
        /// Chosen by GetUniqueLogFile on the first write and reused afterwards, so all entries of
        /// this instance go to one file.
        /// </summary>
        private string _filename = null;
        /// <summary>
        /// Last values written as headers. Starting at null makes the first entry write every
        /// header whose current value is not null.
        /// </summary>
        private string _episode = null;
        private string _chapter = null;
        private string _scene = null;
        private string _sequence = null;

        /// <summary>
        /// Each constructor overwrites it, so Instance refers to the most recently created mode, or
        /// is null before any exists.
        /// </summary>
        private static LazyAnimationMode _instance;
        /// <summary>
        /// In-memory set that serves both the on-screen list and the suppression of repeated log
        /// entries.
        /// </summary>
        private HashSet<string> _animations;
        private Vector2 _scrollPos;
        
        #endregion

        #region construction

        public static LazyAnimationMode Instance { get { return _instance; } }

        public LazyAnimationMode(DebugView view) : base(view)
        {
            _instance = this;
            _animations = new HashSet<string>();
        }

        public override string Name { get { return "Lazy Animations"; } }

        public override string Description { get { return ""; } }

        #endregion

        #region logic

        public override void PrintContent()
        {
            _scrollPos = GUILayout.BeginScrollView(_scrollPos);
            {
                foreach (string name in _animations)
                {
                    GUILayout.Label(name);
                }
            }
            GUILayout.EndScrollView();
        }

        public override void Update()
        {
            
        }

        internal void LogAnimation(string animationName, bool randomPlay)
        {
            string name = animationName;
            // Repeated names return here without a warning or a file write.
            if (!_animations.Contains(name))
            {
                _animations.Add(name);
                Debug.LogWarning("Lazy Loaded Animation: " + animationName);

                //write to file
                StreamWriter writer = GetWriter();

                // Tab-separated line; the trailing "random" column appears only when randomPlay is
                // true.
                writer.WriteLine(" * \t" + animationName + (randomPlay ? "\trandom" : ""));

                // Closing flushes the entry and releases the file until the next call reopens it.
                writer.Close();
            }
        }

        #endregion

        #region helper

        private StreamWriter GetWriter()
        {
            // Headers are written from the widest section to the narrowest, which gives the
            // nesting seen in the file.
            var writer = EnsureFile();
            EnsureEpisode(writer);
            EnsureChapter(writer);
            EnsureScene(writer);
            EnsureSequence(writer);
            return writer;
        }

        private void EnsureEpisode(StreamWriter writer)
        {
            // Compared by string value. For example, a switch of episode writes a blank line, the
            // episode name and a "########" underline.
            if (_episode != View.Application.GetCurrentEpisodeName())
            {
                _episode = View.Application.GetCurrentEpisodeName();
                writer.WriteLine();
                writer.WriteLine(_episode);
                writer.WriteLine("########");
                writer.WriteLine();
            }
        }

        private void EnsureChapter(StreamWriter writer)
        {
            if (_chapter != View.Application.GetCurrentChapterName())
            {
                _chapter = View.Application.GetCurrentChapterName();
                writer.WriteLine();
                writer.WriteLine("Chapter: " + _chapter);
            }
        }

        private void EnsureScene(StreamWriter writer)
        {
            string sceneName = "unknown scene";
            // Falls back to "unknown scene" when any link of the chain is missing.
            if (View.Application != null && View.Application.GameContext != null && View.Application.GameContext.GameState != null)
            {
                sceneName = View.Application.GameContext.GameState.GetCurrentSceneId();
            }
            if (this._scene != sceneName)
            {
                this._scene = sceneName;
                writer.WriteLine(this._scene);
                writer.WriteLine();
            }
        }

        private void EnsureSequence(StreamWriter writer)
        {
            // Three outcomes: empty when no sequence player is reachable, "no sequence" when it is
            // inactive, otherwise the id of the main sequence.
            string sequence = "";
            if (View.Application != null && View.Application.GameContext != null && View.Application.GameContext.SequencePlayer != null)
            {
                if (View.Application.GameContext.SequencePlayer.IsActive)
                {
                    sequence = View.Application.GameContext.SequencePlayer.PlayingMainSequence.Id;
                }
                else
                {
                    sequence = "no sequence";
                }
            }
            if(this._sequence != sequence)
            {
                this._sequence = sequence;
                writer.WriteLine();
                writer.WriteLine(this._sequence);
            }
        }

        private StreamWriter EnsureFile()
        {
            if (string.IsNullOrEmpty(_filename))
            {
                _filename = GetUniqueLogFile("anim", "log");
            }

            // The file is created on first use; later entries are appended to the same file after
            // earlier ones closed it.
            if (!File.Exists(_filename))
            {
                return File.CreateText(_filename);
            }
            else
            {
                return new StreamWriter(new FileStream(_filename, FileMode.Append));
            }
        }

        #endregion
    }
}
