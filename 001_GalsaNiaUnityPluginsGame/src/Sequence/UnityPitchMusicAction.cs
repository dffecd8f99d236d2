/*
 * Lowers the music pitch linearly from 1 to 0 over the action's Time, then stops all music and
 * finishes.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    using GalsaNia.Game.Core.Assets.Sequence.Actions;
    using GalsaNia.UnityPlugins.Game;
    using UnityEngine;

    public class UnityPitchMusicAction : PitchMusicAction, IUnityAction
    {
        private AbstractGameApplication _application;
        private float _currentTime;

        protected override void Start()
        {
            this._currentTime = base.Time;
        }

        public void SetApplication(AbstractGameApplication application)
        {
            this._application = application;
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);
            // Counts down in seconds using the frame delta rather than the milliseconds argument.
            this._currentTime -= UnityEngine.Time.deltaTime;
            if (this._currentTime > 0f)
            {
                // The fraction elapsed drives the lerp: with Time 2 and 0.5 s left, 1 - 0.25 =
                // 0.75 gives a pitch of 0.25.
                float pitch = Mathf.Lerp(1f, 0f, 1f - (this._currentTime / base.Time));
                this._application.SoundManager.SetMusicPitch(pitch);
            }
            else
            {
                this._application.SoundManager.StopAllMusic(0f);
                base.Done = true;
            }
        }
    }
}
