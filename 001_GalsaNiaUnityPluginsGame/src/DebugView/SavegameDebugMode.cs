/*
 * Draws a debug panel that toggles the application's action autosave flag, writes a new save, and
 * lists every existing savegame as a button that loads it. Nothing is cached between frames:
 * PrintContent asks the manager for the savegame list on each GUI pass, so a new save appears on
 * the next draw.
 */
using System;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;
using System.IO;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Savegame;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SavegameDebugMode : DebugMode
    {
        OptionsCollection _options;

        public SavegameDebugMode(DebugView view) : base(view)
        {
            _options = new OptionsCollection();
        }

        public override string Name
        {
            get { return "Savegames"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override void Update()
        {
        }

        /// <summary>
        /// Returns before drawing anything while the application or its savegame manager is absent,
        /// so the panel stays empty until both exist.
        /// </summary>
        public override void PrintContent()
        {
            if (View.Application == null)
                return;

            if (View.Application.SavegameManager == null)
                return;

            if (GUILayout.Button("Action Autosave: " + (View.Application.ActionAutosave ? "on" : "off")))
            {
                View.Application.ActionAutosave = !View.Application.ActionAutosave;
            }
            
            GUILayout.Label("--");

            if (GUILayout.Button("new Save"))
            {
                View.Application.SavegameManager.Save("Debug Save", null);
            }

            GUILayout.Label("--");

            foreach (AbstractSavegameItem item in View.Application.SavegameManager.GetSavegames())
            {
                if (GUILayout.Button(GetSavegameString(item)))
                {
                    // The flag is set before Load is called, so it is already in place while that
                    // load runs.
                    View.Application.SceneManager.SendLogicEnter = true;
                    View.Application.SavegameManager.Load(item, null);
                }
            }
        }

        /// <summary>
        /// Builds a three-line button caption: the name with the file name (without extension) in
        /// brackets, then the current scene, then the played time as zero-padded
        /// hours:minutes:seconds followed by the creation time. For example, 1 h 5 min 3 s gives
        /// 01:05:03.
        /// </summary>
        private string GetSavegameString(AbstractSavegameItem item)
        {
            string text = "";

            text += item.Name + " ";
            text += String.Format("({0}){1}", Path.GetFileNameWithoutExtension(item.Filename), Environment.NewLine);

            text += item.CurrentScene + Environment.NewLine;

            text += item.TimePlayed.Hours.ToString("00") + ":" + item.TimePlayed.Minutes.ToString("00") + ":" + item.TimePlayed.Seconds.ToString("00");
            text += " - ";
            text += item.CreationDateTime;

            return text;
        }
    }
}
