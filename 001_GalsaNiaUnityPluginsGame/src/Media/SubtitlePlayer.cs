using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

using LumenWorks.Framework.IO.Csv;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Media
{
    /// <summary>
    /// Plays subtitle content based on timespans.
    /// </summary>
    internal class SubtitlePlayer
    {
        /// <summary>
        /// A section of the internal subtitle playlist.
        /// </summary>
        private struct Entry
        {
            /// <summary>
            /// Times in seconds, compared against the speech clip time or summed frame time.
            /// </summary>
            public readonly float begin;
            public readonly float end;
            public readonly string id;

            /// <summary>
            /// Constructs a new entry.
            /// </summary>
            /// <param name="begin">The begin.</param>
            /// <param name="end">The end.</param>
            /// <param name="id">The id.</param>
            public Entry(float begin, float end, string id)
            {
                this.begin = begin;
                this.end = end;
                this.id = id;
            }

            /// <summary>
            /// Checks if the given time is within the time span.
            /// </summary>
            /// <param name="time">The time.</param>
            /// <returns>True if the entry contains the given time.</returns>
            public bool Contains(float time)
            {
                // Both bounds are inclusive, so at a shared boundary two adjacent entries both
                // match.
                if (begin <= time && time <= end)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// A list containing all subtitle texts.
        /// </summary>
        private readonly List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// Gets the current time of the subtitle player.
        /// </summary>
        public float Time { get; private set; }

        /// <summary>
        /// Gets subtitle id at current time.
        /// </summary>
        public string Current { get; private set; }

        /// <summary>
        /// Loads a csv based subtitle list.
        /// </summary>
        /// <param name="source">The subtitle source file.</param>
        public void Load(TextReader source)
        {
            // No header row and ';' as delimiter; each row is begin;end;id, and further columns
            // are ignored.
            var csv = new CsvReader(source, false, ';');
            foreach (var row in csv)
            {
                // Rows with fewer than three fields are skipped without a warning.
                if (row.Length >= 3)
                {
                    float timeStart, timeEnd;
                    // Parsing uses the invariant culture, so decimal separators in the file are
                    // read the same on every machine.
                    if (float.TryParse(row[0], NumberStyles.Float, CultureInfo.InvariantCulture, out timeStart) && float.TryParse(row[1], NumberStyles.Float, CultureInfo.InvariantCulture, out timeEnd))
                    {     
                        // Entries append to any left over from an earlier Load; only Unload clears
                        // them.
                        _entries.Add(new Entry(timeStart, timeEnd, row[2]));
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning(string.Format("!!! could not parse entry {1}", row));
                    }
                }
            }

            Current = null;
            Time = 0f;
        }

        /// <summary>
        /// Stops the subtitle player and discarts all subtitle.
        /// </summary>
        public void Unload()
        {
            Current = null;
            _entries.Clear();
        }

        /// <summary>
        /// Sets the time and updates.
        /// </summary>
        /// <param name="time">The time.</param>
        public void SetTime(float time)
        {
            Time = time;
            UpdateCurrent();
        }

        /// <summary>
        /// Adds time and updates.
        /// </summary>
        /// <param name="deltaTime">The delta time.</param>
        public void AddTime(float deltaTime)
        {
            Time += deltaTime;
            UpdateCurrent();
        }

        /// <summary>
        /// Updates the Current data.
        /// </summary>
        void UpdateCurrent()
        {
            Current = null;
            // Every entry is checked and the last matching one wins, so on overlap the later row
            // in the file takes priority.
            foreach (var entry in _entries)
            {
                if (entry.Contains(Time))
                {
                    Current = entry.id;
                }
            }
        }
    }
}
