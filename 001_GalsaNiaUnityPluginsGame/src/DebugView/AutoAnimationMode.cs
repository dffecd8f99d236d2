/*
 * Provides a debug-view page for inspecting and driving auto-animation controllers. It gathers
 * every controller in the scene that has a merged config, drops them when a scene change starts
 * and gathers them again once it ends. One controller is selected at a time and cycled with
 * wrap-around by arrow keys or buttons. PrintContent draws toggles for the controller's asset,
 * facial and focus components, then each configured state with its specials, idles and
 * transitions. Clicking a state or animation asks the controller to switch to it or play it, and
 * the current ones are highlighted.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;

using System;
using System.Collections.Generic;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class AutoAnimationMode : DebugMode
    {
        public override string Name { get { return "Auto Animation"; } }

        public override string Description
        {
            get
            {
                return "[A] Previous Char\n" +
                       "[B] Next Char";
            }
        }

        /// <summary>
        /// Both stay null from the start of a scene change until OnSceneChanged runs; Next,
        /// Previous and PrintContent check for this.
        /// </summary>
        private AbstractAutoAnimationController[] _controllers;
        private AbstractAutoAnimationController _currentController;
        private bool _showIds;

        public AutoAnimationMode(DebugView view)
            : base(view)
        {
            UpdateControllers();
        }

        /// <summary>
        /// Dropping both references makes input and drawing do nothing until the new scene's
        /// controllers are collected.
        /// </summary>
        public override void OnSceneChange(SceneChangeRequest request)
        {
            _controllers = null;
            _currentController = null;
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);
            UpdateControllers();
        }

        /// <summary>
        /// Controllers without a MergedConfig are skipped, because PrintContent iterates
        /// MergedConfig.States for the selection.
        /// </summary>
        public void UpdateControllers()
        {
            _currentController = null;

            List<AbstractAutoAnimationController> controllers = new List<AbstractAutoAnimationController>();
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(AbstractAutoAnimationController)))
            {
                AbstractAutoAnimationController c = (AbstractAutoAnimationController)o;

                if (c.MergedConfig != null)
                {
                    controllers.Add(c);
                }
            }

            _controllers = controllers.ToArray();
            // An empty result leaves nothing selected, and PrintContent then draws nothing.
            if (_controllers.Length > 0)
            {
                _currentController = _controllers[0];
            }
        }

        public override void Update()
        {
            // Right arrow or keypad 5 moves to the next controller; left arrow or keypad 4 moves
            // to the previous one.
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Keypad5))
            {
                Next();
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Keypad4))
            {
                Previous();
            }
        }

        public override void PrintContent()
        {
            if (_currentController == null)
            {
                return;
            }

            GUILayout.BeginVertical(GetBackgroundStyle());
            {
                GUILayout.BeginHorizontal(GUILayout.Width(View.menuWidth));
                {
                    if (GUILayout.Button("<", GUILayout.Width(25)))
                    {
                        Previous();
                    }
                    if (GUILayout.Button(">", GUILayout.Width(25)))
                    {
                        Next();
                    }
                    GUILayout.Label(_currentController.name, CreateFontStyle(16, FontStyle.Bold, FontColor.Yellow));
                    // A disabled controller is still listed and selectable, with a red notice
                    // beside its name.
                    if (!_currentController.enabled)
                    {
                        GUILayout.Label("CONTOLLER IS DISABLED", CreateFontStyle(14, FontStyle.Bold, FontColor.Red, TextAnchor.MiddleCenter));
                    }
                }
                GUILayout.EndHorizontal();

                GUILayout.BeginVertical();
                {
                    // Toggles whether each animation label also shows its db_id.
                    if (GUILayout.Button("SHOW IDs"))
                    {
                        _showIds = !_showIds;
                    }
                    // Each optional component gets a single button offering the opposite of its
                    // current state; components that are absent get no button.
                    SceneObjectIdentifier identifier = _currentController.GetComponent<SceneObjectIdentifier>();
                    if (identifier != null)
                    {
                        if (identifier.IsEnabled)
                        {
                            if (GUILayout.Button("DISABLE ASSET"))
                            {
                                identifier.DisableAsset();
                            }
                        }
                        else
                        {
                            if (GUILayout.Button("ENABLE ASSET"))
                            {
                                identifier.EnableAsset();
                            }
                        }
                    }
                    FacialController faceCtrl = _currentController.gameObject.GetComponent<FacialController>();
                    if (faceCtrl != null)
                    {
                        if (faceCtrl.enabled)
                        {
                            if (GUILayout.Button("DISABLE FACIAL"))
                            {
                                faceCtrl.enabled = false;
                            }
                        }
                        else
                        {
                            if (GUILayout.Button("ENABLE FACIAL"))
                            {
                                faceCtrl.enabled = true;
                            }
                        }
                    }
                    FocusController focusCtrl = _currentController.gameObject.GetComponent<FocusController>();
                    if (focusCtrl != null)
                    {
                        if (focusCtrl.enabled)
                        {
                            if (GUILayout.Button("DISABLE FOCUS"))
                            {
                                focusCtrl.enabled = false;
                            }
                        }
                        else
                        {
                            if (GUILayout.Button("ENABLE FOCUS"))
                            {
                                focusCtrl.enabled = true;
                            }
                        }
                    }

                    // Draws one block per state, each followed by a small spacer label.
                    foreach (AutoAnimationState state in _currentController.MergedConfig.States)
                    {
                        DrawState(state, _currentController);

                        GUILayout.Label(" ", CreateFontStyle(4));
                    }
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndVertical();
        }

        private void DrawState(AutoAnimationState state, AbstractAutoAnimationController controller)
        {
            GUILayout.BeginVertical();
            {
                // Identity comparison against the controller's current state decides the orange
                // highlight.
                bool isCurrentState = controller.CurrentState == state;
                if (GUILayout.Button(state.name, CreateFontStyle(14, FontStyle.Bold, isCurrentState ? FontColor.Orange : FontColor.Normal)))
                {
                    // Clicking the state name asks the controller to switch to that state by name.
                    controller.SetVisualState(state.name, false, null);
                }

                DrawAnimations("[S]\t", state.Specials, controller);
                DrawAnimations("[I]\t", state.Idles, controller);
                DrawAnimations("[T]\t", state.Transitions, controller);
            }
            GUILayout.EndVertical();
        }

        private void DrawAnimations<T>(string type, List<T> animations, AbstractAutoAnimationController controller) where T : AutoAnimationItem
        {
            // An empty list draws nothing, not even the trailing spacer.
            if (animations.Count == 0)
                return;

            foreach (T item in animations)
            {
                AutoAnimationItem i = item;
                bool isCurrentAnimation = i == controller.CurrentAnimation;
                if (GUILayout.Button(PrintAnimation(type, i), CreateFontStyle(12, FontStyle.Normal, isCurrentAnimation ? FontColor.Orange : FontColor.Normal)))
                {
                    // Plays by the item's name field, while the label shows its Name property.
                    PlayAnimation(i.name, controller);
                }
            }
            GUILayout.Label("", CreateFontStyle(2));
        }

        private string PrintAnimation(string type, AutoAnimationItem i)
        {
            // Produces labels such as "[I]\tName", with " (id)" appended while ids are shown.
            string content = type;
            content += i.Name;
            if (_showIds)
            {
                content += " (" + i.db_id + ")";
            }
            return content;
        }

        private void PlayAnimation(string animName, AbstractAutoAnimationController controller)
        {
            controller.PlayAnimation(animName);
        }

        private void Next()
        {
            if (_controllers == null || _controllers.Length == 0)
                return;
            // IndexOf returns −1 when the selection is not in the array, which becomes 0 here and
            // selects the first controller.
            int i = Array.IndexOf(_controllers, _currentController);
            i++;
            if (i >= _controllers.Length)
            {
                i = 0;
            }
            _currentController = _controllers[i];
        }

        private void Previous()
        {
            if (_controllers == null || _controllers.Length == 0)
                return;
            // A missing selection gives −1, then −2, which wraps to the last controller; from
            // index 0 it also wraps to the last.
            int i = Array.IndexOf(_controllers, _currentController);
            i--;
            if (i < 0)
            {
                i = _controllers.Length - 1;
            }
            _currentController = _controllers[i];
        }
    }
}
