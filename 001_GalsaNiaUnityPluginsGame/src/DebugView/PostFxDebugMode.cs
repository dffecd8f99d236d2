/*
 * A debug page for post effects. G or joystick button 3 flips the ImageEffects component on each
 * enabled camera not tagged BgCamera or GuiCamera. The arrow keys or joystick buttons 1 and 2 step
 * the _selectedFX counter up or down. PrintContent looks for a camera of that kind and shows a
 * notice when none is enabled.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
	class PostFxDebugMode : DebugMode {
		/// <summary>
		/// Only NextFx and PreviousFx change this value, by one step each.
		/// </summary>
		int _selectedFX = 10000;
		
		public override string Name {
			get { return "PostFX"; }
		}

		public override string Description {
			get { return "[A] Toggle\n[X] Previous\n[B] Next\n[Y] Toggle All"; }
		}

		public PostFxDebugMode(DebugView view) : base(view) {
		}

		public override void Update() {
            if (Input.GetKeyDown(KeyCode.G) || Input.GetKeyDown(KeyCode.JoystickButton3)) {
                ToggleAll();
			}
			if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.JoystickButton1)) {
				NextFx();
			}
			if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.JoystickButton2)) {
				PreviousFx();
			}
		}

        public override void PrintContent() {
            Camera activeCamera = null;
            foreach (Camera camera in UnityEngine.Object.FindObjectsOfType(typeof(Camera))) {
                // The first enabled camera that is not tagged for background or GUI counts as the
                // active one.
                if(camera.enabled && camera.tag != "BgCamera" && camera.tag != "GuiCamera") {
                    activeCamera = camera;
                    break;
                }
            }

            if(activeCamera == null) {
                GUILayout.Label("No Camera enabled!");
                return;
            }
        }

		void NextFx() {
			_selectedFX++;
		}

		void PreviousFx() {
			_selectedFX--;
		}
		
        void ToggleAll() {
            Camera activeCamera;
            // Every qualifying camera is flipped on its own rather than set to one shared state,
            // so cameras that start out different stay different.
            foreach (Camera camera in UnityEngine.Object.FindObjectsOfType(typeof(Camera))) {
                activeCamera = camera;
                if (activeCamera.enabled && activeCamera.tag != "BgCamera" && activeCamera.tag != "GuiCamera") {
                    ImageEffects effects = activeCamera.GetComponent<ImageEffects>();
                    if(effects != null) {
                        effects.enabled = !effects.enabled;
                    }
                }
            }
        }
	}
}
