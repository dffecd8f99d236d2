/*
 * Lets a tester step through the animation providers in the current scene and trigger any of their
 * animations by name. UpdateProviders fills the list from the AbstractAnimationProvider objects
 * found in the scene, skipping auto animation controllers, and selects the first one.
 * OnSceneChange empties the list before a scene change, and OnSceneChanged rebuilds it afterwards.
 * Next and Previous cycle the selection with wraparound. They are driven both by the arrow keys or
 * joystick buttons in Update and by the < and > buttons in PrintContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SimpleAnimationDebugMode : DebugMode
    {
        List<AbstractAnimationProvider> _providers = new List<AbstractAnimationProvider>();
        /// <summary>
        /// Holds the selected provider. It is null while nothing is selected, and PrintContent then
        /// draws nothing.
        /// </summary>
        AbstractAnimationProvider _currentProvider;

        public SimpleAnimationDebugMode(DebugView view)
            : base(view)
        {
            UpdateProviders();
        }

        public override string Name
        {
            get { return "Simple Animation"; }
        }

        public override string Description
        {
            get { return "[A] Previous Item\n[B] Next Item"; }
        }

        public override void OnSceneChange(SceneChangeRequest request)
        {
            _providers.Clear();
            _currentProvider = null;
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);
            UpdateProviders();
        }

        private void UpdateProviders()
        {
            _providers.Clear();

            foreach (AbstractAnimationProvider provider in UnityEngine.Object.FindObjectsOfType(typeof(AbstractAnimationProvider)))
            {
                if (provider is AbstractAutoAnimationController) continue;

                _providers.Add(provider);
            }

            // When no providers are found, _currentProvider keeps its previous value; after
            // OnSceneChange that value is null.
            if (_providers.Count > 0)
            {
                _currentProvider = _providers[0];
            }
        }
        public override void Update()
        {
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.JoystickButton1))
            {
                Next ();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.JoystickButton0))
            {
                Previous();
            }
        }
        public override void PrintContent()
        {
            if (_currentProvider == null)
                return;

            GUILayout.BeginVertical(GetBackgroundStyle());

            GUILayout.BeginHorizontal(GUILayout.Width(this.View.menuWidth));
            if (GUILayout.Button("<", GUILayout.Width(25)))
            {
                Previous();
            }

            if (GUILayout.Button(">", GUILayout.Width(25)))
            {
                Next();
            }

            GUILayout.Label(_currentProvider.name, CreateFontStyle(16, FontStyle.Bold, FontColor.Yellow, TextAnchor.MiddleLeft));
            
            GUILayout.EndVertical();

            // The enable/disable button appears only when the provider's object carries a
            // SceneObjectIdentifier, and its caption follows the asset's current IsEnabled state.
            SceneObjectIdentifier id = _currentProvider.GetComponent<SceneObjectIdentifier>();
            if (id != null)
            {
                if (id.IsEnabled)
                {
                    if (GUILayout.Button("DISABLE ASSET"))
                    {
                        id.DisableAsset();
                    }
                }
                else
                {
                    if (GUILayout.Button("ENABLE ASSET"))
                    {
                        id.EnableAsset();
                    }
                }
            }

            foreach (string item in _currentProvider.GetAnimations())
            {
                if (GUILayout.Button(item))
                {
                    PlayAnimation(item);
                }
            }

            GUILayout.EndVertical();
        }

        private void PlayAnimation(string name)
        {
            // Every animation started from this panel passes true as the second argument.
            _currentProvider.PlayAnimation(name, true);
        }

        private void Next()
        {
            if (_providers.Count == 0)
                return;

            // IndexOf returns -1 when the current provider is not in the list, so Next then
            // selects index 0. For example, with three providers, index 2 becomes 3, which wraps
            // to 0.
            int current = _providers.IndexOf(_currentProvider);
            current += 1;

            if (current >= _providers.Count)
            {
                current = 0;
            }

            _currentProvider = _providers[current];
        }

        private void Previous()
        {
            if (_providers.Count == 0)
                return;

            // A provider that is not in the list gives -1, which becomes -2 and then wraps to the
            // last index. From index 0 the step also wraps to Count - 1.
            int current = _providers.IndexOf(_currentProvider);
            current -= 1;

            if (current < 0)
            {
                current = _providers.Count - 1;
            }

            _currentProvider = _providers[current];
        }
    }
}
