/*
 * Unity MonoBehaviour that relays engine callbacks to the game application given through
 * SetApplication, and starts coroutines on its behalf through RunAsync.
 */
using GalsaNia.UnityPlugins.Game;
using System.Collections;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game {
	/// <summary>
	/// Application Script.
	/// </summary>
	[AddComponentMenu("")]
	public class ApplicationScript : MonoBehaviour {

		private AbstractGameApplication application;

		public void SetApplication(AbstractGameApplication application) {
			this.application = application;
		}

		/// <summary>
		/// Update is forwarded as soon as an application is set, even before it is initialized; the
		/// other callbacks wait for Initialized.
		/// </summary>
		public void Update() {
			if (application != null) {
				application.OnUpdate();
			}
		}



		public void LateUpdate() {
			if (application != null && application.Initialized) {
				application.OnLateUpdate();
			}
		}

		public void OnGUI() {
			if (application != null && application.Initialized) {
				application.OnGui();
			}
		}

		public void OnApplicationQuit() {
			if (application != null && application.Initialized) {
				application.OnQuit();
			}
		}

		public Coroutine RunAsync(IEnumerator operation) {
			return StartCoroutine(operation);
		}
	}
}
