/*
 * Sorts a short stick gesture into a move or a turn. Evaluate is polled repeatedly: it samples two
 * input axes over a 200 ms window and keeps the strongest reading. Complete turns a motion result
 * into the callbacks registered through Create.
 */
using System;
using System.Diagnostics;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.Game.Core.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {

    [Obsolete("DEPRECATED - DO NOT USE IN BOUT2")]
	public class DirectMotion {

		public bool isCommandHandled = false;

		private Stopwatch _inputTimer = new Stopwatch();
		/// <summary>
		/// Peak stick magnitude seen so far in the sampling window. commandVector holds the reading
		/// that produced it.
		/// </summary>
		private float _maxMagnitude;

		public static DirectMotion Create(ApplicationActionCompleteCallback callback = null) {
			var job = new DirectMotion();

			if (callback != null)
				job.MotionComplete += callback;

			return job;
		}

		public EventUtil<ApplicationActionCompleteCallback> MotionComplete = new EventUtil<ApplicationActionCompleteCallback>();
	
		public enum InputCommand {
			None,
			Evaluate,
			Move,
			Turn
		}

        public InputCommand command = InputCommand.Evaluate;

        public Vector2 commandVector = Vector2.zero;

        public Vector2 Vector
        {
            get
            {
                return new Vector2()
                {
                    x = Input.GetAxis("Axis 1"),
                    y = Input.GetAxis("Axis 2")
                };
            }
        }
	
        /// <summary>
        /// Returns true while still sampling and false once command is set. The first call starts
        /// the timer and takes the first sample. Calls within 200 ms only replace commandVector
        /// when the stick is pushed further.
        /// </summary>
        public bool Evaluate()
        {
            if (!this._inputTimer.IsRunning)
            {
                this._inputTimer.Start();
                this._maxMagnitude = this.Vector.magnitude;
                this.commandVector = this.Vector;
                return true;
            }
            if (this._inputTimer.ElapsedMilliseconds < 200)
            {
                if (this.Vector.magnitude > this._maxMagnitude)
                {
                    this._maxMagnitude = this.Vector.magnitude;
                    this.commandVector = this.Vector;
                }
                return true;
            }
            // If the stick has fallen below half its peak, it is treated as a flick and gives
            // Turn; otherwise it gives Move. For example, with a peak of 0.8, a current value of
            // 0.3 (below 0.4) gives Turn and 0.5 gives Move.
            this.command = (this.Vector.magnitude < this._maxMagnitude*0.5f) ? InputCommand.Turn : InputCommand.Move;
            return false;
        }

		/// <summary>
		/// Canceled maps to Canceled, Done maps to Success, and any other result maps to Failed.
		/// Clear runs after the single invoke.
		/// </summary>
		public void Complete(MotionCompleteResult result) {
			switch(result) {
			case MotionCompleteResult.Canceled:
				MotionComplete.Invoke(ApplicationActionResult.Canceled);
				break;
			case MotionCompleteResult.Done:
				MotionComplete.Invoke(ApplicationActionResult.Success);
				break;
			default:
				MotionComplete.Invoke(ApplicationActionResult.Failed);
				break;
			}
			MotionComplete.Clear();
		}
	}
}
