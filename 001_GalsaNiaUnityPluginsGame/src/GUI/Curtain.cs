/*
 * Fades a full-screen GuiSprite overlay in and out: alpha 0 means the curtain is up and the
 * overlay hidden, and alpha 1 means it is down. The instant Up and Down set the state at once. The
 * timed overloads store a start progress, a duration and a callback, and Update advances them each
 * frame until the target is reached. A fade is in progress while _currentState differs from
 * _targetState, and every new call first reports any pending callback as Canceled.
 */
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class Curtain
    {

        #region public members

        public enum State
        {
            Up,
            Down
        }

        public enum FadeActionResult
        {
            Success,
            Failed,
            Canceled
        }

        public delegate void FadeActionComplete(FadeActionResult result);

        /// <summary>
        /// Only a timed fade started with a callback counts; a timed fade without one leaves this
        /// false.
        /// </summary>
        public bool IsFading { get { return _pendingCallback != null; } }
        public bool IsDown { get { return IsFading || _currentState == State.Down; } }

        public State TargetState { get { return _targetState; } }

        #endregion

        #region private members

        private State _currentState;
        private State _targetState;
        private float _progress;
        private float _duration;
        private FadeActionComplete _pendingCallback;
        private GuiSprite _overlay;

        #endregion

        #region constructors

        /// <summary>
        /// Preferabbly, GuiSprite overlay should be a guisprite in the main scene.
        /// </summary>
        public Curtain(int width, int height, GuiSprite overlay)
        {
            _overlay = overlay;
            // Made non-interactive and moved one unit past the top-left corner; together with
            // Resize this makes the overlay overhang the area on every side.
            _overlay.Pickable = false;
            _overlay.Substantial = false;
            _overlay.X = -1;
            _overlay.Y = -1;

            Resize(width, height);
            Up();
        }
        #endregion

        #region private methods

        private Color _color = new Color(0, 0, 0);
        private float Alpha
        {
            get { return _overlay.Color.a; }
            set
            {
                // Keeps the colour chosen for the current fade and replaces only its alpha; the
                // sprite is hidden whenever alpha is exactly 0.
                _overlay.Color = new Color(_color.r, _color.g, _color.b, value);
                _overlay.Visible = value != 0;
            }
        }

        #endregion

        #region public methods

        public void Resize(int width, int height)
        {
            // For example, 1280x720 becomes 1282x723.
            _overlay.Width = width + 2;
            _overlay.Height = height + 3;
        }

        internal void Update(float deltaTime)
        {
            if (_currentState != _targetState)
            {
                // Progress is stored as a fraction, so it is turned back into elapsed time,
                // advanced and divided again: with duration 2 and progress 0.25, a delta of 0.5
                // gives 1.0 / 2 = 0.5.
                float p = _duration * _progress;
                p += deltaTime;
                _progress = Mathf.Clamp01(p / _duration);
                // Alpha follows progress for a fade down and its inverse for a fade up.
                if (_targetState == State.Up) Alpha = 1 - _progress;
                else Alpha = _progress;
                if (_progress == 1)
                {
                    _currentState = _targetState;
                    FadeActionComplete finished = _pendingCallback;
                    // Cleared before the call, so a callback that starts a new fade keeps its new
                    // callback.
                    _pendingCallback = null;
                    if (finished != null) finished(FadeActionResult.Success);
                }
            }
        }

        public void Up()
        {
            UnityEngine.Debug.Log("[CURTAIN] up");
            CancelPending();
            _color = new Color(0, 0, 0);
            _currentState = _targetState = State.Up;
            Alpha = 0;
        }

        public void Down()
        {
            UnityEngine.Debug.Log("[CURTAIN] down");
            CancelPending();
            _color = new Color(0, 0, 0);
            _currentState = _targetState = State.Down;
            Alpha = 1;
        }

        public void Up(float time, FadeActionComplete onComplete = null)
        {
            UnityEngine.Debug.Log("[CURTAIN] up (time: " + time + ")");
            CancelPending();
            // When the curtain is already up, progress starts at 1 and the fade ends with Success
            // on the next Update; from down it starts at 0 and alpha goes from 1 to 0 over the
            // given time.
            if (_currentState != _targetState) _progress = -_progress;
            else if (_currentState == State.Up) _progress = 1;
            else _progress = 0f;
            _color = new Color(0, 0, 0);
            _duration = time;
            _currentState = State.Down;
            _targetState = State.Up;
            _pendingCallback = onComplete;
        }

        public void Down(float time, FadeActionComplete onComplete = null)
        {
            UnityEngine.Debug.Log("[CURTAIN] down (time: " + time + ")\t" + StackTraceUtility.ExtractStackTrace());
            CancelPending();
            // Mirrors the timed Up: if already down it finishes on the next Update, and from up
            // alpha goes from 0 to 1.
            if (_currentState != _targetState) _progress = -_progress;
            else if (_currentState == State.Down) _progress = 1;
            else _progress = 0f;
            _color = new Color(0, 0, 0);
            _duration = time;
            _currentState = State.Up;
            _targetState = State.Down;
            _pendingCallback = onComplete;
        }

        public void Fade(Color targetColor, float time, FadeActionComplete onComplete = null)
        {
            UnityEngine.Debug.Log("[CURTAIN] fade (color: " + targetColor + " time: " + time + ")");
            // Alpha 0 and 1 map to the timed Up and Down; any other alpha starts no fade and
            // reports Failed at once.
            if (targetColor.a == 0) Up(time, onComplete);
            else if (targetColor.a == 1) Down(time, onComplete);
            else if (onComplete != null) onComplete.Invoke(FadeActionResult.Failed);
            // Assigned after Up or Down because both reset the colour to black; the overlay takes
            // this colour the next time Alpha is set.
            _color = targetColor;
        }

        private void CancelPending()
        {
            if (_pendingCallback != null) _pendingCallback(FadeActionResult.Canceled);
            _pendingCallback = null;
        }

        internal void SetRemainingDownTime(float time)
        {
            // Keeps the progress, so the alpha does not jump, and makes the remaining time equal to
            // the given value, e.g. 3 s at progress 0.5 gives duration 6.
            _duration = (_progress < 1f) ? time / (1f - _progress) : time;
        }

        #endregion

    }
}
