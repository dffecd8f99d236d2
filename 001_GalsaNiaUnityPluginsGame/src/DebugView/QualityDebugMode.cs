/*
 * A debug page for graphics settings. Joystick button 0 steps a stored rendering-path value, and
 * button 1 flips every ImageEffects component. Buttons 2 and 3 move the configured quality level
 * down or up, wrapping at the ends. PrintContent shows the main camera's rendering path and depth
 * texture mode, plus one button per quality level with the current one tinted blue. SetQuality
 * writes the chosen level into the application config and calls ApplyChanges(true).
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
    class QualityDebugMode : DebugMode {
        public override string Name {
            get { return "Quality"; }
        }

        public override string Description {
            get { return "[A] Toggle RenderMode\n[B] Toggle PostFX\n[Y] Next Quality\n[X] Previous Quality"; }
        }

        RenderingPath _renderMode;

        public QualityDebugMode(DebugView view) : base(view) {
            // -1 is not one of the values returned by Enum.GetValues, so IndexOf returns -1 and
            // the first press yields the first RenderingPath value, (-1 + 1) % count = 0.
            _renderMode = (RenderingPath) (-1);
        }

        public override void Update() {
            if (Input.GetKeyDown(KeyCode.JoystickButton0)) {
                // SetRenderMode only stores the value in _renderMode.
                SetRenderMode(NextRenderMode(_renderMode));
            }

            if (Input.GetKeyDown(KeyCode.JoystickButton1)) {
                TogglePostFX();
            }

            if (Input.GetKeyDown(KeyCode.JoystickButton2)) {
                PreviousQuality();
            }

            if (Input.GetKeyDown(KeyCode.JoystickButton3)) {
                NextQuality();
            }
        }

        void TogglePostFX() {
            // Each component is flipped on its own, so effects that start out in different states
            // stay different.
            foreach (Behaviours.Cameras.PostFX.ImageEffects fx in UnityEngine.Object.FindObjectsOfType(typeof(Behaviours.Cameras.PostFX.ImageEffects))) {
                fx.enabled = !fx.enabled;
            }
        }

        RenderingPath NextRenderMode(RenderingPath renderMode) {
            List<RenderingPath> list = new List<RenderingPath>((RenderingPath[]) Enum.GetValues(typeof(RenderingPath)));
            int index = list.IndexOf(_renderMode);
            return list[(index + 1) % list.Count];
        }

		void SetRenderMode(RenderingPath renderingPath) {
			_renderMode = renderingPath;
		}

        public override void PrintContent() {
            if (Camera.main != null) {
                GUILayout.Label(Camera.main.renderingPath.ToString());
                GUILayout.Label(Camera.main.depthTextureMode.ToString());
            }

            // The quality buttons read View.Application.Config, so they are drawn only when an
            // application exists.
            if (View.Application != null) {
                PrintQualityButton(QualityManager.QualityLevel.Ultra);
                PrintQualityButton(QualityManager.QualityLevel.High);
                PrintQualityButton(QualityManager.QualityLevel.Medium);
                PrintQualityButton(QualityManager.QualityLevel.Low);
            }
        }

        void PrintQualityButton(QualityManager.QualityLevel type) {
            // Only the button for the current level is tinted. RestoreGuiBackgroundColor is called
            // after every button, tinted or not.
            QualityManager.QualityLevel currentQuality = View.Application.Config.Data.Quality;
            if (currentQuality == type) {
                SetGuiBackgroundColor(Color.blue);
            }

            if (GUILayout.Button(type.ToString())) {
                SetQuality(type);
            }

            RestoreGuiBackgroundColor();
        }

        void ShiftQuality(int delta) {
            int currentQuality = (int) View.Application.Config.Data.Quality;
            int numQuals = Enum.GetValues(typeof(QualityManager.QualityLevel)).Length;
            // The double modulo wraps negative steps. With 4 levels, going back from 0 gives (-1 %
            // 4 + 4) % 4 = 3. This relies on the level values running from 0 to numQuals - 1.
            int newQuality = ((currentQuality + delta) % numQuals + numQuals) % numQuals;
            SetQuality((QualityManager.QualityLevel) newQuality);
        }

        void NextQuality() {
            ShiftQuality(1);
        }

        void PreviousQuality() {
            ShiftQuality(-1);
        }

        /// <summary>
        /// Changes nothing when no application exists; otherwise it stores the level and applies
        /// the config at once.
        /// </summary>
        void SetQuality(QualityManager.QualityLevel quality) {
            if (View.Application == null) {
                return;
            }

            View.Application.Config.Data.Quality = quality;
            View.Application.Config.ApplyChanges(true);
        }
    }
}
