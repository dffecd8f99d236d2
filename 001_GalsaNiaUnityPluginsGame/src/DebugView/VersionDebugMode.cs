/*
 * Shows version information: the game version from the application, the version of the executing
 * assembly, and the id and version of each episode known to the chapter loader. Each entry appears
 * as a caption line, then the value, then a blank spacer line.
 */
using System.ComponentModel;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using System;
using GalsaNia.UnityPlugins.Game.Util;
using System.Reflection;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class VersionDebugMode : DebugMode
    {
        private string _playerVersion;
        
        public override string Name
        {
            get { return "Versions"; }
        }
        
        public override string Description
        {
            get
            {
                return "";
            }
        }

        public VersionDebugMode(DebugView view)
            : base(view)
        {
            // Read once at construction from the executing assembly's name, since that version
            // cannot change while the program runs.
            _playerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public override void Update()
        {
        }

        public override void PrintContent()
        {
            GUILayout.Label("Game Version:");
            GUILayout.Label(View.Application.GetGameVersion());
            GUILayout.Label("");

            GUILayout.Label("Player Version:");
            GUILayout.Label(_playerVersion);
            GUILayout.Label("");

            foreach(EpisodeInfo info in View.Application.ChapterLoader.Episodes)
            {
                GUILayout.Label(info.Id + ":");
                GUILayout.Label(info.Version);
                GUILayout.Label("");
            }
        }
    }
}
