/*
 * Copies a focus property from another asset's logic onto the owning character. Each frame it
 * reads focusProperty from the asset named by focusAsset. When the value changes, a value of
 * "none" unfocuses the owner and any other value focuses it on the scene object with that id.
 */
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class PersistantCharacterFocus : CharacterBehaviour, IApplicationComponentBehaviour<SceneManager>
	{
		public string focusAsset = "";
		public string focusProperty = "focus_character";

		/// <summary>
		/// Starts as "none", so an initial value of "none" triggers no Unfocus.
		/// </summary>
		private string _currentFocus = "none";
		private SceneManager _sceneManager = null;
		private AssetLogic _logic = null;

		public void Update()
		{
			if (null == Owner) return;

			if (null == _sceneManager) return;

			if (null == _logic)
				_logic = PoolManager.Instance.GetPoolByAssetId(focusAsset).GetAssetById(focusAsset).GetLogic();

			if (!_logic.HasProperty(focusProperty)) return;

			string newTarget = _logic.GetProperty(focusProperty) as string;
			if (newTarget != _currentFocus)
			{
				if (newTarget == "none")
					Owner.Unfocus();
				else
					Owner.Focus(GetFocusTarget(newTarget), true);

				_currentFocus = newTarget;
			}
		}

		private SceneObjectBase GetFocusTarget(string targetId)
		{
			return _sceneManager.GetObject(targetId);
		}

		public void SetComponent(SceneManager component)
		{
			_sceneManager = component;
		}

		private void OnDestroy()
		{
			_sceneManager = null;
			_logic = null;
		}

	}
}
