/*
 * Provides a debug panel for tuning audio. Three sliders set the global music, speech and effect
 * volume modifiers on SoundManager, and each sound recorded in SfxInfo.Infos gets its own replay
 * button, hide button and volume slider. The constructor turns SfxInfo recording on. An atmo
 * switch enables or disables the audio component of every object tagged SoundEffect, and it
 * reapplies the off state after each scene change. Export writes the recorded sounds and their
 * volumes to a text file in the user path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Util;
using System.IO;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SfxDebugMode : DebugMode
    {

        public SfxDebugMode(DebugView view) : base(view)
        {
            SfxInfo.enabled = true;
        }

        public override string Name
        {
            get { return "SFX Mode"; }
        }

        public override string Description
        {
            get { return "Adjust the volume of played SFXes";  }
        }
        /// <summary>
        /// Remembers the atmo switch across scene changes; while it is false, OnSceneChanged turns
        /// newly loaded SoundEffect audio off again.
        /// </summary>
        private bool _atmoEnabled = true;
        /// <summary>
        /// Holds filenames hidden from the list. SfxInfo keeps recording those sounds, and Clear
        /// empties both this list and the recorded infos.
        /// </summary>
        private List<String> _ignore = new List<string>();
        public override void Update()
        {
        }

        public override void OnSceneChanged(SceneChange.SceneChangeRequest request)
        {
            base.OnSceneChanged(request);
            if (!_atmoEnabled)
            {
                SetAtmo(false);
            }
        }
        public override void PrintContent()
        {
            GUILayout.BeginVertical(GetBackgroundStyle());

            GUILayout.Label("Music (" + SoundManager.MUSIC_VOLUME_MOD.ToString("0.00")+")");
            SoundManager.MUSIC_VOLUME_MOD = GUILayout.HorizontalSlider(SoundManager.MUSIC_VOLUME_MOD, 0.0f, 1.0f);

            GUILayout.Label("Speech (" + SoundManager.SPEECH_VOLUME_MOD.ToString("0.00")+")");
            SoundManager.SPEECH_VOLUME_MOD = GUILayout.HorizontalSlider(SoundManager.SPEECH_VOLUME_MOD, 0.0f, 1.0f);
            
            GUILayout.Label("Effects (" + SoundManager.EFFECT_VOLUME_MOD.ToString("0.00")+")");
            SoundManager.EFFECT_VOLUME_MOD = GUILayout.HorizontalSlider(SoundManager.EFFECT_VOLUME_MOD, 0.0f, 1.0f);

            if (GUILayout.Button("Export"))
            {
                Export();
            }
            // The caption names the action a click performs, so it reads OFF while atmo is
            // enabled.
            if (GUILayout.Button("Atmo " + (_atmoEnabled ? "OFF" : "ON")))
            {
                _atmoEnabled = !_atmoEnabled;
                SetAtmo(_atmoEnabled);
            }
            if (GUILayout.Button("Clear"))
            {
                _ignore.Clear();
                SfxInfo.Infos.Clear();
            }

            var infos = SfxInfo.Infos;

            // The keys are copied to an array before looping because the slider below writes back
            // into the same dictionary. The copy lets infos[info] be assigned without changing the
            // sequence being iterated.
            var refinfos = infos.Keys.ToArray().Reverse();
            foreach (var info in refinfos)
            {
                if (_ignore.Contains(info.Filename))
                    continue;

                GUILayout.BeginHorizontal();

                if (GUILayout.Button("[>]", GUILayout.Width(22)))
                {
                    // Replays the sound on its recorded target at the volume its slider currently
                    // holds.
                    View.Application.SoundManager.PlayEventSound(info.Target, info.Filename, infos[info]);
                }
                if (GUILayout.Button("[X]", GUILayout.Width(22)))
                {
                    _ignore.Add(info.Filename);
                }

                GUILayout.Label(info.Filename);

                GUILayout.EndHorizontal();
                infos[info] = GUILayout.HorizontalSlider(infos[info], 0.0f, 1.0f);
            }

            GUILayout.EndVertical();
        }

        private void SetAtmo(bool status)
        {
            GameObject[] atmos = GameObject.FindGameObjectsWithTag("SoundEffect");
            foreach (var atmo in atmos)
            {
                if (atmo.audio != null)
                {
                    atmo.audio.enabled = status;
                }
            }
        }
        private void Export()
        {
            string filepath = PathUtil.CombinePath(PathUtil.GetUserPath(), "sfx_" + DebugKeys.GetDateTime() + ".txt");
            
            var stream = File.CreateText(filepath);

            foreach (var info in SfxInfo.Infos)
            {
                // Each line has the form filename;target;volume and follows the dictionary's
                // enumeration order.
                stream.WriteLine(info.Key.Filename + ";" + info.Key.Target + ";" + info.Value);
            }

            stream.Close();

            View.ShowMessage("SFX Exported to '" + filepath +"'", 5);
        }
    }
}
