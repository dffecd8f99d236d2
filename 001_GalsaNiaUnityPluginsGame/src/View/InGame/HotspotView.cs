/*
 * Tracks which interactable scene objects are on screen while the view is active and, under
 * non-controller input, draws a pulsing icon marker over each one. Update drives the work each
 * frame. UpdateActiveHotspots reconciles the Hotspot list against the scene manager's interactable
 * objects and the screen rectangle. UpdatePosition moves each marker to its object's projected
 * focus position and picks the icon for its interaction mode. OnEffectDoneHandler chains a
 * marker's show effect into a repeating wobble and destroys markers whose effects finish while the
 * view is inactive, and losing the ability to interact hides the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using Container = GalsaNia.UnityPlugins.Game.GUI.Container;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
	public class HotspotView : AbstractScreenView {

		// this is both width and height of hotspot frame
		private const int SIZE = 64;

		// place to store all the sprites for the hotspots on the right layer
		private bool _active;
		private List<Hotspot> _hotspots = new List<Hotspot>();
		/// <summary>
		/// Holds entries only for hotspots created under non-controller input, so a Hotspot may
		/// have no sprite; every access checks ContainsKey or ContainsValue first.
		/// </summary>
		private Dictionary<LogicSceneObjectBase, GuiSprite> _hotspotSprites = new Dictionary<LogicSceneObjectBase, GuiSprite>();
		private Dictionary<InteractionMode, Texture> _interactionIcons = new Dictionary<InteractionMode, Texture>();
		private SceneManager _sceneManager;

		/// <summary>
		/// Yields nothing while inactive, so callers see an empty sequence after Hide even though
		/// _hotspots may still hold entries.
		/// </summary>
		public IEnumerable<LogicSceneObjectBase> Hotspots
		{
			get
			{
				if (_active)
				{
					foreach (var hotspot in _hotspots)
					{
						yield return hotspot.SceneObject;
					}
				}
			}
		}

		public EventUtil<EventHandler> OnShow = new EventUtil<EventHandler>();
		public EventUtil<EventHandler> OnHide = new EventUtil<EventHandler>();
		/// <summary>
		/// Scratch lists reused every frame so that no new lists are allocated per call.
		/// </summary>
		private List<LogicSceneObjectBase> _tempSceneObjects = new List<LogicSceneObjectBase>();
		private List<Hotspot> _tempHotspots = new List<Hotspot>();

		public HotspotView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory, guiSystem)
		{
		}

		/// <summary>
		/// Must run before Update, which relies on _sceneManager. Calling it twice would throw,
		/// because Dictionary.Add rejects duplicate keys.
		/// </summary>
		public override void Init()
		{
			_sceneManager = this.GuiSystem.Application.SceneManager;
			_interactionIcons.Add(InteractionMode.Examine, GuiSystem.GetTexture("ControllerPicking/Examine"));
			_interactionIcons.Add(InteractionMode.PickUp, GuiSystem.GetTexture("ControllerPicking/Take"));
			_interactionIcons.Add(InteractionMode.Use, GuiSystem.GetTexture("ControllerPicking/Use"));
			_interactionIcons.Add(InteractionMode.Direct, GuiSystem.GetTexture("ControllerPicking/Talk"));
			_interactionIcons.Add(InteractionMode.Leave, GuiSystem.GetTexture("ControllerPicking/Leave"));
		}

		public override void Show()
		{
			_active = true;
			OnShow.Invoke(this, EventArgs.Empty);
		}

		public override void Hide()
		{
			_active = false;
			OnHide.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Moves the InteractableChanged subscription from the old control to the new one, so only
		/// the current control can hide this view.
		/// </summary>
		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
			if (oldControl != null)
			{
				oldControl.InteractableChanged -= OnInteractableChanged;
			}
			if (newControl != null)
			{
				newControl.InteractableChanged += OnInteractableChanged;
			}
		}

		/// <summary>
		/// Positions refresh even while inactive, so markers still fading out keep following their
		/// objects. A sprite created by the reconciliation below is positioned only on the next
		/// frame.
		/// </summary>
		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			// we don't care for visible items, they don't move
			if (!GuiSystem.IsControllerInput())
			{
				UpdatePosition();
			}
			if (_active)
			{
				UpdateActiveHotspots();
			}
		}

		// checks if the item is visible
		private bool IsItemVisible(LogicSceneObjectBase item)
		{
			// Tests only the focus point, so an object whose focus point is just off-screen counts
			// as invisible even when part of it shows.
			Vector2 screenPosition = GuiSystem.WorldToScreenPosition(item.GetFocusPosition());
			return GuiSystem.Screen.ScreenRect.Contains(screenPosition);
		}

		private void UpdateActiveHotspots()
		{
			// first check which ones disappear
			_tempSceneObjects.Clear();
			_tempSceneObjects.AddRange(_sceneManager.GetInteractableObjects());
			_tempHotspots.Clear();
			_tempHotspots.AddRange(_hotspots);
			// Iterates the copy because removing from _hotspots inside a foreach over it would
			// invalidate the enumerator.
			foreach (Hotspot hotspot in _tempHotspots)
			{
				if (!_tempSceneObjects.Contains(hotspot.SceneObject) || !IsItemVisible(hotspot.SceneObject))
				{
					// no longer present in the scene or not visible any longer => I'll be back ;-)
					if (_hotspotSprites.ContainsKey(hotspot.SceneObject))
					{
						// Sprites exist only for hotspots made under non-controller input; the
						// input may have changed since.
						_hotspotSprites[hotspot.SceneObject].Hide(false);
						GuiElementFactory.Destroy(_hotspotSprites[hotspot.SceneObject], false);
						_hotspotSprites.Remove(hotspot.SceneObject);
					}
					_hotspots.Remove(hotspot);
				}
			}
			foreach (LogicSceneObjectBase item in _tempSceneObjects)
			{
				// Contains walks the Hotspots iterator, a linear scan for each interactable item.
				if (!Hotspots.Contains(item) && IsItemVisible(item))
				{
					// We need a template for each item in the hotspot layer
					if (!GuiSystem.IsControllerInput())
					{
						GuiSprite sprite;
						// The view name plus the asset Id gives each marker a distinct element
						// name.
						sprite = GuiElementFactory.Create<GuiSprite>(string.Format("{0}/Hostspot({1})", Name, ((Asset)item.Asset).Id), GuiSystem.Screen);
						sprite.Pickable = false;
						sprite.VOrigin = Container.VerticalAlignment.Center;
						sprite.HOrigin = Container.HorizontalAlignment.Center;
						// hide/show effects
						sprite.AddShowEffect(EffectFactory.AlphaFadeIn(0.3f, false, true));
						// Width grows from 0 up toward 128 and eases back to SIZE, giving a pop-in
						// effect.
						sprite.AddShowEffect(new EaseEaseEffect("Width", 0, 128, 0.3f, 0, SIZE, 0.5f, true));
						sprite.AddShowEffect(new EaseEaseEffect("Height", 0, 128, 0.3f, 0, SIZE, 0.5f, true));
						// The "wobble" effect pulses between SIZE and 128 and back to SIZE, so a
						// marker stays at SIZE when it is idle.
						sprite.AddEffect("wobble", new EaseEaseEffect("Width", SIZE, 128, 0.3f, SIZE, SIZE, 0.5f, false));
						sprite.AddEffect("wobble", new EaseEaseEffect("Height", SIZE, 128, 0.3f, SIZE, SIZE, 0.5f, false));
						sprite.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f, false, true));
						sprite.OnEffectDone += OnEffectDoneHandler;
						sprite.Show(false);

						_hotspotSprites.Add(item, sprite);
					}
					// Added even under controller input, so Hotspots still reports the object
					// although no marker is drawn.
					_hotspots.Add(new Hotspot(GuiSystem, item));
				}
			}
		}

		private void UpdatePosition()
		{
			foreach (Hotspot hotspot in _hotspots)
			{
				if (!_hotspotSprites.ContainsKey(hotspot.SceneObject))
				{
					continue;
				}
				_hotspotSprites[hotspot.SceneObject].X = hotspot.X;
				_hotspotSprites[hotspot.SceneObject].Y = hotspot.Y;
				// Modes without a registered icon leave the sprite's current texture unchanged.
				if (_interactionIcons.ContainsKey(hotspot.SceneObject.Asset.InteractionMode))
				{
					_hotspotSprites[hotspot.SceneObject].TextureAtlas = _interactionIcons[hotspot.SceneObject.Asset.InteractionMode];
				}
			}
		}

		/// <summary>
		/// The "show" end always starts the wobble. Any other finished effect restarts the wobble
		/// while active. Once Hide has cleared _active, the next finished wobble destroys the
		/// sprite and drops its Hotspot.
		/// </summary>
		public void OnEffectDoneHandler(object sender, ItemEventArgs<string> args)
		{
			if(args.Value == "hide" )
			{
				// do nothing if hide
				return;
			}
			GuiSprite sprite = sender as GuiSprite;
			// buffer if first show only
			if (args.Value == "show")
			{
				sprite.StartEffect("wobble");
				return;
			}
			if (_active)
			{
				sprite.StartEffect("wobble");
				return;
			}

			// clean up the hide effect done ...
			sprite.Hide(false);
			GuiElementFactory.Destroy(sprite, false);

			// kill both sprite and data object (if sprite still exists)
			if (_hotspotSprites.ContainsValue(sprite) )
			{
				LogicSceneObjectBase sceneObject = _hotspotSprites.Single(hotspot => hotspot.Value == sprite ).Key;
				_hotspotSprites.Remove(sceneObject);
				Hotspot removedHotspot = _hotspots.Single(item => item.SceneObject == sceneObject);
				_hotspots.Remove(removedHotspot);
			}
		}

		public bool IsActive
		{
			get { return _active; }
		}

		/// <summary>
		/// Reacts only to losing interaction; regaining it does not call Show.
		/// </summary>
		private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
		{
			if (!args.MayInteract() && IsActive)
			{
				Hide();
			}
		}
		/// <summary>
		/// Recomputes the screen position on every read, so X and Y follow camera movement. Each
		/// read does its own world-to-screen projection.
		/// </summary>
		private class Hotspot : IComparable<Hotspot>
		{
			private GuiSystem _guiSystem;
			public Hotspot(GuiSystem guiSystem, LogicSceneObjectBase sceneObject )
			{
				_guiSystem = guiSystem;
				SceneObject = sceneObject;
			}

			public LogicSceneObjectBase SceneObject { get; private set; }
			
			public int X { get { return Mathf.RoundToInt(ScreenPosition.x); } }
			public int Y { get { return Mathf.RoundToInt(ScreenPosition.y); } }
			public Vector2 ScreenPosition { get { return _guiSystem.WorldToScreenPosition(SceneObject.GetFocusPosition()); } }

			/// <summary>
			/// Orders by rounded X, then Y. For example, (10,50) against (10,20) has equal X, so it
			/// returns 50 - 20 = 30, sorting the first after the second.
			/// </summary>
			public int CompareTo(Hotspot other)
			{
				if (X != other.X)
				{
					return X - other.X;
				}
				return Y - other.Y;
			}

			public override string ToString()
			{
				return string.Format("Hotspot({0})[{1}]", SceneObject.Identifier, ScreenPosition);
			}
		}
	}
}
