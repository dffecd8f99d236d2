/*
 * Manages the on-screen icons for one pickable scene item in controller mode: a main picking
 * sprite copied from the view's base sprite, plus action and examine sprites created lazily when
 * the item gains focus. Four easers drive the fade-in, fade-out and focus scale, and callers must
 * call Update each frame so they advance by the view's DeltaTime. Show must run before
 * SetGuiPosition, ScreenRect, Focus or UpdateInteractionMode, because they use the main sprite
 * that Show creates. Show also subscribes to the picking container's effect-done event and the
 * hotspot view's show event, and Destroy removes both handlers. While the hotspot view is active
 * and the item is unfocused, a "wobble" effect group pulses the main sprite's width and height.
 */
using System;
using System.Linq;
using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;
using GalsaNia.UnityPlugins.Game.View;

using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.Game.Core.Assets;


namespace GalsaNia.UnityPlugins.Game.GUI
{
	/// <summary>
	/// Controller pickable focus item's gui representation.
	/// </summary>
	public class ControllerFocusItem
	{
		/// <summary>
		/// Extra scale reached at full focus: with easer.Current at 1 the main sprite's Scale is
		/// 1.5, and at 0.5 it is 1.25.
		/// </summary>
		const float ADD_SCALE = 0.5f;
		
		ControllerPickingView _view;
		LogicSceneObjectBase _item;
		
		ContinuesEaser _showEaser;
		ContinuesEaser _hideEaser;
		ContinuesEaser _focusEaser;
		ContinuesEaser _unfocusEaser;
		
		GuiSpriteScalable _mainPickingSprite;
		GuiSprite _secondayPickingSprite;
		GuiSprite _mainActionSprite;
		GuiSprite _secondaryActionSprite;
		
		/// <summary>
		/// Set by Show and cleared only when the hide fade reports done, so Focus, Unfocus and
		/// Remove still act while the fade-out runs.
		/// </summary>
		bool _active = false;
		Vector2 _position;
		Rect _screenRect;
		bool _focused = false;
		
		/// <summary>
		/// Created once by the first AddWobble call and reused afterwards, each time re-targeted
		/// and re-added to the "wobble" group.
		/// </summary>
		GalsaNia.UnityPlugins.Game.GUI.Effects.EaseEaseEffect _widthWobble;
		GalsaNia.UnityPlugins.Game.GUI.Effects.EaseEaseEffect _heightWobble;
		
		public LogicSceneObjectBase Item {
			get { return _item; }	
		}
		
		public Vector2 Position {
			get { return _position; }	
		}
		
		public bool IsRemoving{
			get { return _hideEaser.IsEasing(); }	
		}
		
		public bool IsShowing{
			get { return _showEaser.IsEasing(); }	
		}
		
		public bool IsFocused{
			get { return _focused; }	
		}
		
		public ControllerFocusItem(ControllerPickingView view, LogicSceneObjectBase item)
		{
			_view = view;
			_item = item;
			
			_showEaser = new ContinuesEaser(EaseShow);
			_hideEaser = new ContinuesEaser(EaseHide);
			_focusEaser = new ContinuesEaser(EaseFocus);
			_unfocusEaser = new ContinuesEaser(EaseUnfocus);
			
			// When the unfocus ease is cancelled by Show or Focus, the main action sprite's alpha
			// drops to 0; when it completes normally, the wobble is added back.
			_unfocusEaser.OnEaseCanceled += EaseUnfocusCancel;
			_unfocusEaser.OnEaseDone += OnUnfocusEaseDone;			
		}
			
		/// <summary>
		/// Updates and maintains animation states.
		/// </summary>
		public bool Update()
		{
			// An active item reports dirty every frame even when no ease runs. Because |= does not
			// short-circuit, every easer advances each frame.
			bool dirty = _active;
			
			dirty |= _showEaser.Update(_view.DeltaTime);
			dirty |= _focusEaser.Update(_view.DeltaTime);
			dirty |= _unfocusEaser.Update(_view.DeltaTime);
			dirty |= _hideEaser.Update(_view.DeltaTime);
			
			return dirty;
		}
		
		public void Destroy()
		{
				// Clearing each sprite's Parent detaches it from the picking container.
				_view.PickingContainer.OnEffectDone -= OnEffectDone;
				_view.Application.InGameViewManager.HotspotView.OnShow -= OnHotspotViewShow;
				
				if(_mainPickingSprite != null)
					_mainPickingSprite.Parent = null;
				if(_secondayPickingSprite != null)
					_secondayPickingSprite.Parent = null;
				if(_mainActionSprite != null)
					_mainActionSprite.Parent = null;
				if(_secondaryActionSprite != null)
					_secondaryActionSprite.Parent = null;
		}
		
		/// <summary>
		/// Shows controller focus item's gui representation.
		/// </summary>
		public void Show(Vector2 pos)
		{
			// The sprite and both event subscriptions are made only once per instance, so a Show
			// after Remove reuses them and does not subscribe twice.
			if(_mainPickingSprite == null)
			{
				_mainPickingSprite = new GuiSpriteScalable(_view.BasePickingSprite.Name, (int)_view.BasePickingSprite.Width, (int)_view.BasePickingSprite.Height);
				_mainPickingSprite.X = _view.BasePickingSprite.X;
				_mainPickingSprite.Y = _view.BasePickingSprite.Y;
				_mainPickingSprite.VAnchor = _view.BasePickingSprite.VAnchor;
				_mainPickingSprite.VOrigin = _view.BasePickingSprite.VOrigin;
				_mainPickingSprite.HAnchor = _view.BasePickingSprite.HAnchor;
				_mainPickingSprite.HOrigin = _view.BasePickingSprite.HOrigin;
				_mainPickingSprite.Visible = _view.BasePickingSprite.Visible;
				_mainPickingSprite.Pickable = _view.BasePickingSprite.Pickable;
				_mainPickingSprite.ZDepth = _view.BasePickingSprite.ZDepth;
				_mainPickingSprite.TextureAtlas = _view.BasePickingSprite.TextureAtlas;
				_mainPickingSprite.Parent = _view.PickingContainer;
				
				_mainPickingSprite.Scale = 1f;
				
				_view.PickingContainer.OnEffectDone += OnEffectDone;
				_view.Application.InGameViewManager.HotspotView.OnShow += OnHotspotViewShow;
			}
			
			AddWobble();			
			
			// The icon is re-read from the item's current interaction mode on every Show, and
			// alpha is reset to 0 so the show ease fades in from invisible.
			_mainPickingSprite.TextureAtlas = _view.GetInteractionIcon(_item.Asset.InteractionMode);
			_mainPickingSprite.Visible = true;
			_mainPickingSprite.Color = ColorUtil.ChangeAlpha(_mainPickingSprite.Color, 0f);
			
			_active = true;	
			
			// Stops the hide fade so it no longer pulls the alpha toward 0 while the show ease
			// raises it.
			if(_hideEaser.IsEasing())
				_hideEaser.Cancel();
			
			if(_unfocusEaser.IsEasing())
				_unfocusEaser.Cancel();
			
			_showEaser.Ease(0f, 1f, 0.25f);
		}
		
		/// <summary>
		/// Marks the cached ScreenRect as stale; it starts true and only SetGuiPosition sets it
		/// again.
		/// </summary>
		private bool _dirty = true;
		
		/// <summary>
		/// Sets the gui position for focus item.
		/// </summary>
		public void SetGuiPosition(Vector2 pos)
		{
			_dirty = true;
			
			_position = pos;

			// The main sprite's position is rounded, while the others are truncated with fixed
			// offsets; for example, position (100.7, 50.2) puts the main sprite at (101, 50) and
			// the action sprite at (55, 5).
			_mainPickingSprite.X = Mathf.RoundToInt(pos.x);
			_mainPickingSprite.Y = Mathf.RoundToInt(pos.y);

			if(_mainActionSprite != null)
			{
				_mainActionSprite.X = (int)_position.x - 45;
				_mainActionSprite.Y = (int)_position.y - 45;
			}
			
			if(_secondayPickingSprite != null)
			{
				// Focus places these sprites at +80,+10 and +60,-5; a later SetGuiPosition moves
				// them to the offsets here.
				_secondayPickingSprite.X = (int)_position.x + 90;
				_secondayPickingSprite.Y = (int)_position.y + 13;
			}
			
			if(_secondaryActionSprite != null)
			{
				_secondaryActionSprite.X = (int)_position.x + 62;
				_secondaryActionSprite.Y = (int)_position.y - 8;
			}
		}
		
		/// <summary>
		/// Gets the screen rect of focus item's gui representation.
		/// </summary>
		public Rect ScreenRect
		{
			get
			{
				// Otherwise the previous union is returned unchanged.
				if(_dirty){
					float minX, maxX, minY, maxY;
					
						minX = _mainPickingSprite.ScreenRect.xMin;
						maxX = _mainPickingSprite.ScreenRect.xMax;
						minY = _mainPickingSprite.ScreenRect.yMin;
						maxY = _mainPickingSprite.ScreenRect.yMax;
					
					if(_mainActionSprite != null)
					{
						minX = Mathf.Min(minX, _mainActionSprite.ScreenRect.xMin);
						maxX = Mathf.Max(maxX, _mainActionSprite.ScreenRect.xMax);
						minY = Mathf.Min(minY, _mainActionSprite.ScreenRect.yMin);
						maxY = Mathf.Max(maxY, _mainActionSprite.ScreenRect.yMax);
					}
					
					if(_secondayPickingSprite != null)
					{
						minX = Mathf.Min(minX, _secondayPickingSprite.ScreenRect.xMin);
						maxX = Mathf.Max(maxX, _secondayPickingSprite.ScreenRect.xMax);
						minY = Mathf.Min(minY, _secondayPickingSprite.ScreenRect.yMin);
						maxY = Mathf.Max(maxY, _secondayPickingSprite.ScreenRect.yMax);
					}
					
					if(_secondaryActionSprite != null)
					{
						minX = Mathf.Min(minX, _secondaryActionSprite.ScreenRect.xMin);
						maxX = Mathf.Max(maxX, _secondaryActionSprite.ScreenRect.xMax);
						minY = Mathf.Min(minY, _secondaryActionSprite.ScreenRect.yMin);
						maxY = Mathf.Max(maxY, _secondaryActionSprite.ScreenRect.yMax);
					}
					// Union of all sprite rectangles; for example, a main sprite spanning x
					// 80..120 and an action sprite spanning 55..95 give x 55 and width 65.
					_screenRect = new Rect(minX, minY, maxX- minX, maxY-minY);
					_dirty = false;
				}
				return _screenRect;
			}
		}
		
		/// <summary>
		/// Removes the GUI representation.
		/// </summary>
		public void Remove()
		{
			// Does nothing for an item that is not shown.
			if(_active == false)
				return;
			
			// The action sprite is made fully transparent, while the examine sprites are hidden,
			// which also makes the focus and unfocus eases skip them.
			if(_mainActionSprite != null)
			_mainActionSprite.Color = ColorUtil.ChangeAlpha(_mainActionSprite.Color, 0f);
			if(_secondayPickingSprite != null)
				_secondayPickingSprite.Visible = false;
			if(_secondaryActionSprite != null)
				_secondaryActionSprite.Visible = false;
		
			_focused = false;
			
			if(_unfocusEaser.IsEasing())
				_unfocusEaser.Cancel();
				
			if(_showEaser.IsEasing())
				_showEaser.Cancel();
			
			// Fades the main alpha from 1 to 0; _active becomes false only once this ease reports
			// done.
			_hideEaser.Ease(1f, 0f, 0.25f);
			_hideEaser.OnEaseDone += (ContinuesEaser easer) => { _active = false; };
				
			// Runs after _focused is cleared, so resetSize restores the base width and height.
			RemoveWobble();
		}
		
		/// <summary>
		/// Handles item focus event.
		/// </summary>
		public void Focus()
		{
			if(!_active)
				return;
			
			_focused = true;
			
			// The action sprites are cloned from the view's base sprites on first focus and reused
			// in later focus cycles.
			if(_mainActionSprite == null)
				_mainActionSprite = _view.BaseMainActionSprite.Clone() as GuiSprite;
			
			_mainActionSprite.X = (int)_position.x - 45;
			_mainActionSprite.Y = (int)_position.y - 45;
			_mainActionSprite.Visible = true;
			_mainActionSprite.Color = ColorUtil.ChangeAlpha(_mainActionSprite.Color, 0f);
			
			// Examine extras are shown only when the item's main mode is not Examine and its
			// current state has an examine sequence other than "none".
			if(HasSecondaryExamine())
			{
				if(_secondayPickingSprite == null)
					_secondayPickingSprite = _view.BasePickingSprite.Clone() as GuiSprite;
				
				_secondayPickingSprite.X = (int)_position.x + 80;
				_secondayPickingSprite.Y = (int)_position.y + 10;
				_secondayPickingSprite.TextureAtlas = _view.GetInteractionIcon(InteractionMode.Examine);
				_secondayPickingSprite.Visible = true;
				_secondayPickingSprite.Color = ColorUtil.ChangeAlpha(_secondayPickingSprite.Color, 0f);

								
				if(_secondaryActionSprite == null)
					_secondaryActionSprite = _view.BaseSecondaryActionSprite.Clone() as GuiSprite;
				
				_secondaryActionSprite.X = (int)_position.x + 60;
				_secondaryActionSprite.Y = (int)_position.y - 5;
				_secondaryActionSprite.Visible = true;
				_secondaryActionSprite.Color = ColorUtil.ChangeAlpha(_mainActionSprite.Color, 0f);
			}				
			
			if(_unfocusEaser.IsEasing())
				_unfocusEaser.Cancel();
			
			// Stops the wobble so that only the focus ease changes the main sprite's size.
			RemoveWobble();
			
			// raise the items above the others
			_mainPickingSprite.ZDepth -= 5;
			if(_secondayPickingSprite != null)
				_secondayPickingSprite.ZDepth -= 5;
			
			// The focus ease runs from 0 to 1, scaling the main sprite to 1.5 and fading the
			// action sprites in.
			_focusEaser.Ease(0f, 1f, 0.25f);
		}
		
		/// <summary>
		/// Handles item unfocus event.
		/// </summary>
		public void Unfocus()
		{
			if(!_active)
				return;
			
			_focused = false;
			
			if(_focusEaser.IsEasing())
				_focusEaser.Cancel();
			
			_mainActionSprite.Color = ColorUtil.ChangeAlpha(_mainActionSprite.Color, 0.1f);
					
			// This reverses the -5 applied by Focus, so Focus and Unfocus must come in pairs to
			// keep the depth stable.
			_mainPickingSprite.ZDepth += 5;
			if(_secondayPickingSprite != null)
				_secondayPickingSprite.ZDepth += 5;
				
			// Runs from 1 to 0, bringing the scale back to 1 and fading the action sprites out; on
			// completion, OnUnfocusEaseDone re-adds the wobble.
			_unfocusEaser.Ease(1f, 0f, 0.25f);
		}
		
		private void AddWobble()
		{
			if(_focused)
				return;
			
			if(!_view.Application.InGameViewManager.HotspotView.IsActive)
				return;
			
			// The wobble is built from the main sprite's size at first use; for a width of 64, the
			// first stage runs from 64 to 128 over 0.3 and the second from 64 to 64 over 0.5.
			if(_widthWobble == null)				
				_widthWobble = new GalsaNia.UnityPlugins.Game.GUI.Effects.EaseEaseEffect("Width", 
					_mainPickingSprite.Width, (2 * _mainPickingSprite.Width), 0.3f, 
					_mainPickingSprite.Width, (_mainPickingSprite.Width), 0.5f, 
					false);
			
			if(_heightWobble == null)				
				_heightWobble = new GalsaNia.UnityPlugins.Game.GUI.Effects.EaseEaseEffect("Height", 
					_mainPickingSprite.Height, (2 * _mainPickingSprite.Height), 0.3f, 
					_mainPickingSprite.Height, (_mainPickingSprite.Height), 0.5f, 
					false);
			
			_widthWobble.Target = _mainPickingSprite;
			_heightWobble.Target = _mainPickingSprite;
			
			// Removing the effects before adding them keeps them from entering the group twice
			// when AddWobble runs again.
			_view.PickingContainer.RemoveEffectFromGroup(_widthWobble, "wobble");
			_view.PickingContainer.RemoveEffectFromGroup(_heightWobble, "wobble");
			
			_view.PickingContainer.AddEffect("wobble", _widthWobble);
			_view.PickingContainer.AddEffect("wobble", _heightWobble);
			
			_view.PickingContainer.StartEffect("wobble");
		}
		
		private void RemoveWobble()
		{
			if(_widthWobble != null)
				_view.PickingContainer.RemoveEffectFromGroup(_widthWobble, "wobble");
			
			if(_heightWobble != null)
				_view.PickingContainer.RemoveEffectFromGroup(_heightWobble, "wobble");
			
			
			resetSize();		
		}
		
		/// <summary>
		///  Reset to default size
		/// </summary>
		private void resetSize(){			
			// The base size is restored only when the item is not focused.
			if(!_focused)
			{
				if(_mainPickingSprite != null)
				{
					_mainPickingSprite.Width = _view.BasePickingSprite.Width;
					_mainPickingSprite.Height = _view.BasePickingSprite.Height;
				}
			}
		}
		
		private bool HasSecondaryExamine()
		{
			return _item.Asset.InteractionMode != InteractionMode.Examine && 
				_item.Asset.CurrentState.GetInteractionSequenceId("examine") != "none";
		}
		
		//
		// Easing methods
		//
		private void EaseShow(ContinuesEaser easer)
		{
			// Show and hide both write easer.Current straight into the main alpha; they differ
			// only in the range passed to Ease.
			_mainPickingSprite.Color = ColorUtil.ChangeAlpha(_mainPickingSprite.Color, easer.Current);
		}
		
		private void EaseHide(ContinuesEaser easer)
		{
			_mainPickingSprite.Color = ColorUtil.ChangeAlpha(_mainPickingSprite.Color, easer.Current);
		}
		
		/// <summary>
		/// Shared by focus and unfocus, with the range setting the direction; for example, Current
		/// 0.5 gives scale 1.25 and half alpha on the action sprites.
		/// </summary>
		private void EaseFocus(ContinuesEaser easer)
		{
			_mainPickingSprite.Scale = 1f + (ADD_SCALE * easer.Current);
			_mainActionSprite.Color = ColorUtil.ChangeAlpha(_mainActionSprite.Color, easer.Current);
			
			if(_secondayPickingSprite != null && _secondayPickingSprite.Visible)
				_secondayPickingSprite.Color = ColorUtil.ChangeAlpha(_secondayPickingSprite.Color, easer.Current);
			
			if(_secondaryActionSprite != null && _secondaryActionSprite.Visible)
				_secondaryActionSprite.Color = ColorUtil.ChangeAlpha(_secondaryActionSprite.Color, easer.Current);
		}
		
		private void EaseUnfocus(ContinuesEaser easer)
		{
			_mainPickingSprite.Scale = 1f + (ADD_SCALE * easer.Current);
			_mainActionSprite.Color = ColorUtil.ChangeAlpha(_mainActionSprite.Color, easer.Current);
			
			if(_secondayPickingSprite != null && _secondayPickingSprite.Visible)
				_secondayPickingSprite.Color = ColorUtil.ChangeAlpha(_secondayPickingSprite.Color, easer.Current);
			
			if(_secondaryActionSprite != null && _secondaryActionSprite.Visible)
				_secondaryActionSprite.Color = ColorUtil.ChangeAlpha(_secondaryActionSprite.Color, easer.Current);
		}
		
		private void EaseUnfocusCancel(ContinuesEaser easer)
		{
			if(_mainActionSprite != null)
				_mainActionSprite.Color = ColorUtil.ChangeAlpha(_mainActionSprite.Color, 0f);
		}
		
		internal void UpdateInteractionMode()
		{
			// Keeps the icon in step with the item's interaction mode; this needs the sprite
			// created by Show.
			_mainPickingSprite.TextureAtlas = _view.GetInteractionIcon(_item.Asset.InteractionMode);
		}
		
		void OnEffectDone(object sender, ItemEventArgs<string> args)
		{
			// The wobble stays in place while the hotspot view is active; it is cleared only when
			// its group finishes after that view is inactive.
			if(args.Value == "wobble" && !_view.Application.InGameViewManager.HotspotView.IsActive){
				RemoveWobble();
			}
		}
		
		void OnUnfocusEaseDone(ContinuesEaser easer)
		{
			AddWobble();
		}
		
		void OnHotspotViewShow(object sender, EventArgs args)
		{
			AddWobble();
		}
	}
}
