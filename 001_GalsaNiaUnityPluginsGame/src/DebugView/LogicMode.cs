/*
 * Debug mode that compares where the game logic places items and characters with what the scene
 * manager has actually spawned in the current scene. It also lets an event be sent to any asset by
 * id. On each completed scene change, RefreshItemInfo sorts the assets into missing, present and
 * misplaced sets, which PrintContent lists and can recompute on demand. The scene manager arrives
 * through SetComponent and is used both by the refresh and by the drawing.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	public class LogicMode : DebugMode
	{
		private SceneManager _sceneManager;
		private string _selectedAssetId = "";
		private string _event = "";

		/// <summary>
		/// Assets whose logic location lies in the current scene but that have no scene object;
		/// being sets, they hold each asset once.
		/// </summary>
		private HashSet<ItemAsset> _missingItems;
		private HashSet<ItemAsset> _presentItems;
		/// <summary>
		/// Assets of spawned scene objects whose logic location doesn't belong to the current
		/// scene; these are shown under Inactive Assets without action buttons.
		/// </summary>
		private HashSet<ItemAsset> _misplacedItems;
		public override string Name
		{
			get { return "Logic"; }
		}

		public override string Description
		{
			get { return ""; }
		}

		public LogicMode(DebugView view)
			: base(view)
		{}

		private string _currentScene;

		public override void OnSceneChanged(SceneChangeRequest request)
		{
			base.OnSceneChanged(request);
			_currentScene = request.TargetSceneId;

			RefreshItemInfo();
		}

		private void RefreshItemInfo()
		{
			_missingItems = new HashSet<ItemAsset>();
			_presentItems = new HashSet<ItemAsset>();
			_misplacedItems = new HashSet<ItemAsset>();

			// Locations that list the current scene. An asset belongs here when its current
			// location id matches one of their ids.
			var locationsInSceneTyped = PoolManager.Instance.GetPool<LocationPool>().GetAssetsAtScene(_currentScene);

			var items = PoolManager.Instance.GetPool<ItemPool>().GetAssets();
			for (int i = 0; i < items.Length; i++)
			{
				var item = (ItemAsset)items[i];
				if (locationsInSceneTyped.Exists((loc) => loc.Id == item.CurrentState.CurrentLocation))
				{
					if (_sceneManager.GetItem(item) == null)
					{
						_missingItems.Add(item);
					}
					else
					{
						_presentItems.Add(item);
					}
				}
			}

			var characters = PoolManager.Instance.GetPool<CharacterPool>().GetAssets();
			for (int i = 0; i < characters.Length; i++)
			{
				// Characters are cast and stored in the ItemAsset sets alongside items, so
				// Character derives from ItemAsset.
				var character = (Character)characters[i];
				if (locationsInSceneTyped.Exists((loc) => loc.Id == character.CurrentState.CurrentLocation))
				{
					if (_sceneManager.GetCharacter(character) == null)
					{
						_missingItems.Add(character);
					}
					else
					{
						_presentItems.Add(character);
					}
				}
			}

			// Checks in the opposite direction: it starts from what is spawned and flags
			// characters and items whose location is unknown or has no entry for this scene.
			foreach (var sobject in _sceneManager.GetAllObjects())
			{
				if (sobject is SceneCharacter)
				{
					string location = ((SceneCharacter)sobject).Asset.CurrentState.CurrentLocation;
					var locasset = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(location);
					if (locasset == null || !locasset.Locations.Exists((locInfo) => locInfo.SceneId == _currentScene))
					{
						_misplacedItems.Add(((SceneCharacter)sobject).Asset);
					}
				}
				if (sobject is SceneItem)
				{
					string location = ((SceneItem)sobject).Asset.CurrentState.CurrentLocation;
					var locasset = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById(location);
					if (locasset == null || !locasset.Locations.Exists((locInfo) => locInfo.SceneId == _currentScene))
					{
						_misplacedItems.Add(((SceneItem)sobject).Asset);
						continue;
					}
				}
			}
		}

		public override void SetComponent(AbstractApplicationComponent component)
		{
			base.SetComponent(component);
			if (component is SceneManager)
			{
				_sceneManager = (SceneManager) component;
			}
		}

		public override void Update()
		{
			
		}

		public override void PrintContent()
		{
			GUILayout.BeginVertical(GetBackgroundStyle());
			// Until a scene change has filled the sets and a scene manager is known, only the
			// not-loaded label is shown.
			if (_missingItems != null && _presentItems != null && _sceneManager != null)
			{
				GUILayout.BeginHorizontal();
				GUILayout.Label("Asset: ", GUILayout.Width(50));
				_selectedAssetId = GUILayout.TextField(_selectedAssetId, GUILayout.Width(View.menuWidth - 80));
				GUILayout.EndHorizontal();

				GUILayout.BeginHorizontal();
				GUILayout.Label("Event: ", GUILayout.Width(50));
				_event = GUILayout.TextField(_event, GUILayout.Width(View.menuWidth - 80));
				GUILayout.EndHorizontal();

				if (GUILayout.Button("Send Event", GUILayout.Width(View.menuWidth - 30)))
				{
					// An unknown id, or an asset without logic, makes the button do nothing; the
					// event name is sent exactly as typed, with no argument.
					Asset targetAsset = PoolManager.Instance.GetAssetById(_selectedAssetId);
					if (targetAsset != null)
					{
						AssetLogic targetLogic = targetAsset.GetLogic();
						if (targetLogic != null)
						{
							targetLogic.Send(_event, null);
						}
					}
				}
				if (
					GUILayout.Button(_sceneManager.Context.GameState.GetCurrentSceneId(),
						CreateFontStyle(14, FontStyle.Bold, FontColor.Normal, TextAnchor.MiddleLeft)))
				{
					// Clicking the current scene id copies the scene's id into the asset field, so
					// events can be sent to the scene itself.
					_selectedAssetId = _sceneManager.Context.CurrentScene.Id;
				}
				GUILayout.Label(_sceneManager.Context.GameState.GetCurrentShot());

				// The sets are not recomputed automatically within a scene, so this button
				// refreshes them after the logic has changed.
				if (GUILayout.Button("Refresh"))
				{
					RefreshItemInfo();
				}

				if (_missingItems.Count > 0)
				{
					GUILayout.Label(" ");
					GUILayout.Label("Missing Assets:",
						CreateFontStyle(14, FontStyle.Bold, FontColor.Normal, TextAnchor.MiddleLeft));
					foreach (var item in _missingItems)
					{
						PrintItem(item);
					}
				}

				if (_presentItems.Count > 0)
				{
					GUILayout.Label(" ");
					GUILayout.Label("Present Assets:",
						CreateFontStyle(14, FontStyle.Bold, FontColor.Normal, TextAnchor.MiddleLeft));
					foreach (var item in _presentItems)
					{
						PrintItem(item);
					}
				}

				if (_misplacedItems.Count > 0)
				{
					GUILayout.Label(" ");
					GUILayout.Label("Inactive Assets:",
						CreateFontStyle(14, FontStyle.Bold, FontColor.Normal, TextAnchor.MiddleLeft));
					foreach (var item in _misplacedItems)
					{
						PrintItem(item, false);
					}
				}
			}
			else
			{
				GUILayout.Label("Logic not loaded!");
			}
			GUILayout.EndVertical();
		}

		private void PrintItem(ItemAsset item, bool buttons = true)
		{
			GUILayout.BeginHorizontal();

			// The L and R buttons appear only when the scene control allows interaction and the
			// caller asks for buttons; L calls UseUtem and R calls ExamineItem.
			if (_sceneManager.Control.MayInteract() && buttons)
			{
				if (GUILayout.Button("L", GUILayout.Width(22)))
				{
					_sceneManager.Control.UseUtem(item);
				}
			}

			if (_sceneManager.Control.MayInteract() && buttons)
			{
				if (GUILayout.Button("R", GUILayout.Width(22)))
				{
					_sceneManager.Control.ExamineItem(item);
				}
			}

			if (GUILayout.Button(item.Id + " (" + item.InteractionMode + ")",
				CreateFontStyle(12, FontStyle.Normal, FontColor.Normal, TextAnchor.MiddleLeft)))
			{
				// Clicking an asset's name puts its id into the asset field for Send Event.
				_selectedAssetId = item.Id;
			}

			GUILayout.EndHorizontal();
		}
	}
}
