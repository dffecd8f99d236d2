/*
 * Decides how world objects under the pointer are picked. Init builds a ControllerPickingProvider
 * when the configured input is Controller and a ClassicPickingProvider otherwise, and a later
 * change of input type rebuilds it. Each frame, GUI picks take precedence and set the context's
 * MouseOverItem, so the provider only updates when the GUI has none. Enable and Disable keep the
 * _enabled flag and the provider in step; game control interaction events and application state
 * changes drive them through MayEnable. Scene, shot and context changes are passed on to whichever
 * provider is current.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.PickingProvider;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
	/// <summary>
	/// This component handles picking. A Provider handles the actual
	/// implementation of the picking, hereby switching between Classic
	/// or TouchController picking.
	/// </summary>
	[RequireApplicationComponent(typeof(Config))]
	public class Picking : AbstractApplicationComponent {

		/// <summary>
		/// Null until Init runs CreateProvider, so the update and forwarding methods assume Init
		/// has already been called.
		/// </summary>
		private AbstractPickingProvider _provider;
		private bool _enabled;

		public Picking(AbstractGameApplication application)
			: base(application) {
			// Starts enabled; every provider is constructed with this flag, so a rebuilt provider
			// begins in the same on or off state.
			_enabled = true;
		}

		public override void Init() {
			CreateProvider(Application.Config.Data.Input);
			base.Init();
		}

		private void CreateProvider(Config.InputType type) {
			if (type == Config.InputType.Controller) {
				_provider = new ControllerPickingProvider(this, _enabled);
			} else {
				_provider = new ClassicPickingProvider(this, _enabled);
			}
		}


		public void Enable() {
			_enabled = true;
			_provider.Enable();
		}

		public void Disable() {
			_enabled = false;
			_provider.Disable();
		}

		/// <summary>
		/// Without a game context nothing is picked, neither by the GUI nor by the provider.
		/// </summary>
		public override void OnUpdate() {
			if (Context == null)
				return;

			if (Application.GuiSystem.HasPicks())
				Context.MouseOverItem = Application.GuiSystem.GetMouseOverItem();
			else
				_provider.Update();
		}

		public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig) {
			base.OnConfigChanged(oldConfig, newConfig);
			// The provider is rebuilt only when the first config arrives or the input type
			// differs, and the new one inherits the current _enabled flag.
			if (oldConfig == null && newConfig != null || (oldConfig.Input != newConfig.Input)) {
				CreateProvider(newConfig.Input);
			}
		}

		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl) {
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

			// Unsubscribing from the old control first stops its interaction events from toggling
			// picking after the switch.
			if (oldControl != null) {
				oldControl.InteractableChanged -= OnInteractableChanged;
			}

			if (newControl != null) {
				newControl.InteractableChanged += OnInteractableChanged;
				bool mayInteract = newControl.MayInteract();
				// Disables when the new control forbids interaction; otherwise MayEnable
				// re-enables only if picking is off and the application is Ingame.
				if (!mayInteract && _enabled) {
					Disable();
				} else if (MayEnable()) {
					Enable();
				}
			}

			// The provider is told about the switch after enable or disable has run, so it sees
			// the updated state.
			_provider.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
		}

		private void OnInteractableChanged(object sender, InteractionBlockEventArgs args) {
			if (!args.MayInteract() && _enabled) {
				Disable();
			} else if (MayEnable()) {
				Enable();
			}
		}

		public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState) {
			base.OnApplicationStateChanged(oldState, newState);

			ApplicationState appState = Application.ApplicationState;
			// Any state other than Ingame disables picking; returning to Ingame enables it only
			// when MayEnable allows.
			if (appState == ApplicationState.Ingame) {
				if (MayEnable()) Enable();
			} else {
				Disable();
			}
		}

		public override void OnSceneChange(SceneChangeRequest request) {
			base.OnSceneChange(request);
			_provider.OnSceneChange(request);
		}

		public override void OnSceneChanged(SceneChangeRequest request) {
			base.OnSceneChanged(request);
			_provider.OnSceneChanged(request);
		}

		public override void OnShotChanged(SceneCamera newShot) {
			base.OnShotChanged(newShot);
			_provider.OnShotChanged(newShot);
		}

		public Vector3? PickPosition() {
			return _provider.GetPosition();
		}

		public bool MayEnable() {
			// Requiring !_enabled keeps Enable from running again while picking is already on,
			// besides needing a control that allows interaction and the Ingame state.
			return !_enabled && Control != null && Control.MayInteract() && Application.ApplicationState == ApplicationState.Ingame;
		}

	}
}
