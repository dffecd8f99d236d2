/*
 * Shows a play or pause icon over the application's video player and forwards play, pause, stop
 * and load calls to that player while the view is enabled. Init must run first, because it takes
 * the player from the application and builds the overlay sprite and its two textures. Showing an
 * icon fades its alpha from 0 to 1 over half a second. A fade that ends at 0 hides the sprite and
 * detaches it from the screen. OnLateUpdate advances the fade each frame and counts down the delay
 * after which a play icon starts fading out.
 */
using System;
using System.Linq;
using GalsaNia.Game.Core.Util;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using GalsaNia.UnityPlugins.Game.Media;
using GalsaNia.UnityPlugins.Game.Util;
using static GalsaNia.UnityPlugins.Game.Util.EaseUtil;

namespace GalsaNia.UnityPlugins.Game.View
{
	[RequireApplicationComponent(typeof(AbstractVideoPlayer))]
	public class MediaPlayerView: AbstractApplicationComponent
	{
		#region Fields

		/// <summary>
		/// Gates Play, Pause and Stop. It is false until Enable sets it, and Disable clears it
		/// again.
		/// </summary>
		private bool _enabled;

		private AbstractVideoPlayer _player;

		private Texture _overlayPlay;

		private Texture _overlayPause;

		/// <summary>
		/// Seconds left before the overlay fades out, where 0 means no fade is pending. Play sets
		/// it to 2 when it shows its icon.
		/// </summary>
		private float _delay;


		private GuiSprite _overlay;
		private ContinuesEaser _overlayFader;
		/// <summary>
		/// Created on first access, so the ease callbacks capture _overlay only after Init has
		/// assigned it. OnLateUpdate reads the backing field instead, so it never creates a fader
		/// just to update it.
		/// </summary>
		private ContinuesEaser _OverlayFader
		{
			get
			{
				if(_overlayFader == null)
				{
					_overlayFader = new ContinuesEaser(
											(easer) =>
												{
													
													// Applies each eased value as the sprite's alpha.
													_overlay.Color = _overlay.Color.ChangeAlpha(easer.Current);
												}
										   );

					_overlayFader.OnEaseDone += (easer) =>
														{
															// Only a fade that ends at exactly 0 removes the
															// sprite; a fade-in ending at 1 leaves it on screen.
															if(easer.Current == 0.0f)
																{
																	_overlay.Visible = false;
																	_overlay.Parent = null;
																}
														};
				}

				return _overlayFader;
			}
		}

		#endregion

		#region Constructor

		public MediaPlayerView(AbstractGameApplication application) : base(application) {}

		#endregion

		#region IAbstractApplicationComponent Impletation

		/// <summary>
		/// Every other member relies on _player or _overlay, both of which are assigned here.
		/// </summary>
		public override void Init()
		{
			_player = Application.VideoPlayer;
			InitOverlay();
			base.Init();
		}

		public override void OnLateUpdate()
		{
			if(_overlayFader != null)
			{
				_overlayFader.Update(Time.deltaTime);
			}

			// Example: Play sets 2 seconds; at 60 frames per second, about 120 frames later the
			// value reaches 0 or below, is clamped to 0, and the icon fades out over 0.5 seconds.
			if(_delay > 0.0f)
			{
				_delay -= Time.deltaTime;
				if(_delay <= 0.0f)
				{
					_delay = 0.0f;
					HideOverlay();
				}
			}
		}

		#endregion

		#region Private Methods

		private void TogglePlayPause()
		{
			// A click during playback pauses and shows the pause icon; otherwise playback starts
			// with the play icon. Both paths do nothing while the view is disabled.
			if(_player.IsPlaying())
				Pause();
			else
				Play(true);
		}
																	   
		#endregion

		#region Public Methods

		/// <summary>
		/// Has no effect; the overlay appears only through Play and Pause.
		/// </summary>
		public void Show() {}

		public void Hide()
		{
			// Skips the fade when the sprite is already hidden.
			if(_overlay.Visible)
				HideOverlay();
		}

		public void Enable()
		{
			_enabled  = true;
		}

		public void Disable()
		{
			// Unloads the video before hiding the overlay and clearing _enabled, so later Play,
			// Pause and Stop calls do nothing until Enable is called.
			_player.Unload();
			Hide();
			_enabled = false;
		}

		#endregion

		#region GUI Overlay

		private void InitOverlay()
		{
			_overlay = new GuiSprite("MediaPlayer/Overlay");
			Application.GuiElementFactory.CreateOrLoadProperties<GUI.Properties.GuiSpriteProperties>(_overlay);
			// Starts fully transparent, so HideOverlay does nothing before the first ShowOverlay.
			_overlay.Color = _overlay.Color.ChangeAlpha(0);

			_overlayPlay = Application.ResourceManager.GetGuiTexture("mediaplayer/overlay_play");
			_overlayPause = Application.ResourceManager.GetGuiTexture("mediaplayer/overlay_pause");
		}

		private void ShowOverlay(Texture overlayTexture)
		{
			// Attaching the sprite to the screen makes it draw; the fade-out callback detaches it
			// again.
			_overlay.Parent = Application.GuiSystem.Screen;
			_overlay.TextureAtlas = overlayTexture;
			_overlay.Visible = true;
			// Fades from alpha 0 to 1 over 0.5 seconds, starting again from 0 each time.
			_OverlayFader.Ease(0.0f, 1.0f, 0.5f);
		}

		private void HideOverlay()
		{
			// Alpha above 0 means the icon is shown or fading in; the fade-out then runs from 1 to
			// 0 whatever the current alpha.
			if(_overlay.Color.a > 0.0f)
			{
				_OverlayFader.Ease(1.0f, 0.0f, 0.5f);
			}
		}

		private void OnGuiItemClicked(System.Collections.Generic.List<Drawable> _picks)
		{
			// Only a click whose first pick has a name ending in Background toggles playback. An
			// empty list makes First() throw.
			if(_picks.First().Name.EndsWith("Background"))
				TogglePlayPause();
		}

		#endregion

		#region PropertiesSetters

		/// <summary>
		/// Unloads the current video, then loads only the first entry; an empty array throws
		/// IndexOutOfRangeException.
		/// </summary>
		internal void SetResouces(params string[] resouces)
		{
			_player.Unload();
			_player.Load(resouces[0]);
		}

		internal void Play(bool overlay = false)
		{
			// Does nothing when disabled or already playing, so the play icon is not shown again.
			if(_enabled && !_player.IsPlaying())
			{
				_player.Play();
				if(overlay)
				{
					ShowOverlay(_overlayPlay);
					// The icon stays fully visible for 2 seconds before OnLateUpdate starts its
					// fade-out.
					_delay = 2f;
				}
			}
		}

		internal void Pause()
		{
			if(_enabled && _player.IsPlaying())
			{
				_player.Pause();
				// Sets no delay, so the pause icon stays until Hide is called or a countdown left
				// pending by an earlier Play runs out.
				ShowOverlay(_overlayPause);
			}

		}

		internal void Stop()
		{
			// Shows no overlay and leaves any pending countdown running.
			if(_enabled)
			{
				_player.Stop();
			}
		}


		/// <summary>
		/// Reads the player directly, regardless of _enabled.
		/// </summary>
		internal bool isPlaying
		{
			get
			{
				return _player.IsPlaying();
			}
		}

		#endregion
	}
}
