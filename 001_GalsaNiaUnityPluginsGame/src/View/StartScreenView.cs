/*
 * Application component for the title screen that waits for a first input and drives the camera's
 * intro animation. It tracks the current shot and, in the Start and MainMenu states, wraps the
 * Animation found under that shot's object. Entering Start shows the screen and rewinds
 * Intro_CameraAnimation to its first frame. While the screen is shown and no notification is open,
 * a left mouse release or joystick button 0 sets the matching input type, plays the intro and
 * switches to MainMenu. Going from Loading to MainMenu without the screen shown jumps the intro to
 * its last frame. Shutdown plays Outro_CameraAnimation.
 */
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View
{
	[RequireApplicationComponent(typeof(CameraManager))]
	[RequireApplicationComponent(typeof(BookMenuView))]
    public class StartScreenView : AbstractApplicationComponent
    {
        /// <summary>
        /// Wrapper over a Unity Animation that can play a clip or pose the object at a clip's first
        /// or last frame.
        /// </summary>
        class AnimationPlayer
        {
            Animation _animation;
            string _clip;

            public AnimationState State
            {
                get
                {
                    if (_clip != null)
                    {
                        return _animation [_clip];
                    }
                    return null;
                }
            }
            public EventUtil<Action> OnPlayed = new EventUtil<Action>();

            public AnimationPlayer(Animation animation)
            {
                _animation = animation;
            }

            public void Play(string name)
            {
                _animation.Play(name);
            }

            public void Update(float delta)
            {

            }

            void Done()
            {
                State.enabled = false;
                _clip = null;
                OnPlayed.Invoke();
            }

            /// <summary>
            /// Setting time to the clip length and sampling poses the object at the final frame
            /// without playing through the clip.
            /// </summary>
            internal void SkipToTheEnd(string name)
            {
                var state = _animation[name];
                if (state != null)
                {
                    state.time = state.length;
                    state.enabled = true;
                    _animation.Sample();
                }
            }

            internal void SkipToBeginning(string name)
            {
                if (_animation.IsPlaying(name))
                {
                    _animation.Stop(name);
                }

                var state = _animation[name];
                if (state != null)
                {
                    // Frame 0 is sampled directly on the object, so the start pose shows even
                    // though the clip is stopped.
                    _animation.gameObject.SampleAnimation(state.clip, 0);
                }
                
            }
        }

        /// <summary>
        /// True while the title screen waits for input; protected so that subclasses can check it
        /// in OnUpdate.
        /// </summary>
        protected bool _active;
        private AnimationPlayer _cameraAnimationPlayer;
        private SceneCamera _currentShot;

        public StartScreenView(AbstractGameApplication appication) : base(appication) { }

		public override void Init()
        {
            base.Init();
        }

		public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
		{
			base.OnApplicationStateChanged (oldState, newState);

            // The wrapper is refreshed first so that Show and SkipToTheEnd act on the Animation
            // under the current shot.
            UpdateAnimationPlayer();

            if (newState == ApplicationState.Start && !_active)
            {
				Show();
			}
			else if (_active)
			{
				// Any other state change while the screen is shown hides it, including a second
				// change to Start.
				Hide();
			}

            // _active is read after the show/hide step above, so this only applies when the screen
            // is not showing.
            if (!_active && oldState == ApplicationState.Loading && newState == ApplicationState.MainMenu)
            {
                if (_cameraAnimationPlayer != null)
                {
                    _cameraAnimationPlayer.SkipToTheEnd("Intro_CameraAnimation");
                }
            }
		}

        private void UpdateAnimationPlayer()
        {
            // Outside Start and MainMenu the previous wrapper is kept. Inside them, a shot without
            // an Animation also keeps the previous wrapper.
            if (_currentShot != null && (Application.ApplicationState == ApplicationState.Start || Application.ApplicationState == ApplicationState.MainMenu))
            {
                Animation animation = _currentShot.GameObject.GetComponentInChildren<Animation>();
                if (animation != null)
                {
                    _cameraAnimationPlayer = new AnimationPlayer(animation);
                }
            }
        }

        public override void OnShotChanged(GalsaNia.UnityPlugins.Game.SceneObjects.SceneCamera newShot)
        {
            base.OnShotChanged(newShot);
            _currentShot = newShot;
            UpdateAnimationPlayer();
        }

        protected virtual void Show()
		{
            if (_cameraAnimationPlayer != null)
            {
                _cameraAnimationPlayer.SkipToBeginning("Intro_CameraAnimation");
            }
            _active = true;
		}

		private void Hide()
		{
			_active = false;
		}
        public override void OnUpdate()
        {
            base.OnUpdate();

            // Input is ignored while a notification is open.
            if (_active && !Application.NotificationView.IsActive())
            {
				if (Input.GetMouseButtonUp(0))
				{
					// The config is written and applied only when the input type actually changes.
					if (Application.Config.Data.Input != Config.InputType.Classic)
					{
						Application.Config.Data.Input = Config.InputType.Classic;
						Application.Config.ApplyChanges(true);
					}
					Close();
				}
				if (Input.GetKeyUp(KeyCode.JoystickButton0))
				{
					if (Application.Config.Data.Input != Config.InputType.Controller)
					{
						Application.Config.Data.Input = Config.InputType.Controller;
						Application.Config.ApplyChanges(true);
					}
					Close();
				}
            }
        }
        protected virtual void Close()
        {
            if (_cameraAnimationPlayer != null)
            {
                // Plays the intro from the first frame set by SkipToBeginning when the screen was
                // shown.
                _cameraAnimationPlayer.Play("Intro_CameraAnimation");
            }
            Application.SetApplicationState(ApplicationState.MainMenu);
            Hide();
        }

        /// <summary>
        /// Only starts the outro clip; it neither changes the application state nor waits for the
        /// clip to finish.
        /// </summary>
        public void Shutdown()
        {
            if (_cameraAnimationPlayer != null)
            {
                _cameraAnimationPlayer.Play("Outro_CameraAnimation");
            }
        }
    }
}
