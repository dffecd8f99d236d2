/*
 * Runs a five-round punching minigame: a target sprite dodges a cursor, and the player must click
 * while the cursor is within the target's hit radius. StartMinigame loads the settings, registers
 * the click handler, builds the sprites and blocks normal interaction; Update then drives a
 * per-round sub-state machine, and StopMinigame undoes the setup. A round ends either by timeout,
 * which fades the target out, or by a hit, which plays a burst effect and waits for the sequence
 * player to start and then finish. The two ZoneChase motions hold the cursor and target positions,
 * and the sprites are moved to match them each frame.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;

using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.Minigames.DrunkenPunch
{
	[Minigame("minigames_drunkenpunch")]
	public class MgDrunkenPunch : AbstractMinigame
	{
		// Config
		private DrunkenPunchSettings _settings;

		// Vars
		private bool _pause;

		
		// FSM
	    private enum State { S0=0, S1, S2, S3, S4, Done }
	    /// <summary>
	    /// Per-round phases: AwaitingHit lasts until a hit or timeout, FadeOut follows a miss, and
	    /// FadeOutSequence followed by the two AwaitingSequence phases follows a hit.
	    /// </summary>
	    private enum SubState { AwaitingHit = 0, FadeOut, FadeOutSequence, AwaitingSequenceStart, AwaitingSequenceStop }

	    private State _state;
	    private SubState _subState;
	    /// <summary>
	    /// Seconds spent in the current sub-state; it is reset whenever a round restarts or a hit
	    /// or timeout begins a fade.
	    /// </summary>
	    private float _subStateTimer;

	    /// <summary>
	    /// Counts hits; five means every round was hit, which unlocks the achievement in
	    /// StopMinigame.
	    /// </summary>
	    private int _hits;
		
		// GUI
		private GuiSprite _targetSprite;
		private GuiSprite _targetTypo;
		private GuiSprite _targetFX;
		private GuiSprite _cursorSprite;

		// Motion
		ZoneChase _cursorMotion = new ZoneChase();
		ZoneChase _targetMotion = new ZoneChase();

		// Defines
		private float TARGET_DODGE_RANGE = 350f;
		private float TARGET_MAX_SPEED = 850f;
		private float TARGET_TIME_OUT = 6f;
		private float TARGET_AGILITY = 2500f;
		/// <summary>
		/// Used only when the target stands still, to turn its dodge back toward the middle once
		/// its local position lies beyond these radii.
		/// </summary>
		private float ARENA_HR = 150f; // Horz Radius
		private float ARENA_VR = 100f; // Vert Radius
		private float SPAWN_OFFSET = 300f;
		private float CONTROLLER_SPEED = 600f;

		/// <summary>
		/// Event sent when entering each state. S0 has no entry because NextState increments before
		/// the lookup.
		/// </summary>
		private Dictionary<State, string> _enterStateEvents = new Dictionary<State, string> {
			{ State.S1, "seq01" },
			{ State.S2, "seq02" },
			{ State.S3, "seq03" },
			{ State.S4, "seq04" },
			{ State.Done, "done" },
		};

		/// <summary>
		/// Texture set for the target in each round. Done has no entry, so SpawnTarget must not run
		/// once the state is Done.
		/// </summary>
		private Dictionary<State, string> _targetGfx = new Dictionary<State, string> {
			{ State.S0, "bam" },
			{ State.S1, "whack" },
			{ State.S2, "zonk" },
			{ State.S3, "kapow" },
			{ State.S4, "whack" },
		};

		public MgDrunkenPunch(MinigameManager manager) : base (manager)
		{
		}

	    // ---------------------------------------------------------------------
	    // Core
	    // ---------------------------------------------------------------------
	    public override void StartMinigame()
		{
			// Fetch config from resources
			_settings = Application.ResourceManager.GetResource<DrunkenPunchSettings>("GUI/Minigames/DrunkenPunch/Settings");

			Debug.Log("DrunkenPunch started!");

			// Register input
			Application.InputManager.RegisterAction(InputAction.MainAction, OnClick, 50);

			// Spawn Sprites
			_targetSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/Target", Application.GuiSystem.SafeFrame);
			_targetSprite.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
			_targetSprite.AddShowEffect(EffectFactory.AlphaFadeIn(1f));
			_targetSprite.AddHideEffect(EffectFactory.AlphaFadeOut(1f));
			_targetSprite.Visible = false;

			_targetTypo = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/TargetTypo", _targetSprite);
			_targetTypo.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
			_targetTypo.AddHideEffect(EffectFactory.AlphaFadeOut(0.75f));
			_targetTypo.Visible = false;

			_targetFX = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/TargetFX", Application.GuiSystem.SafeFrame);
			_targetFX.AddShowEffect(EffectFactory.AlphaFadeIn(0.25f));
			_targetFX.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
			_targetFX.Visible = false;
			
			_cursorSprite = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/DrunkenPunch/Cursor", Application.GuiSystem.Screen);
			_cursorSprite.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Profile);
			_cursorSprite.Visible = false;

			// Motion
			_cursorMotion.DeadZone = 10f;
			_cursorMotion.CapZone = 200f;
			_cursorMotion.CapSpeed = 500f;
			_cursorMotion.Agility = 1000f;

			_targetMotion.DeadZone = 10f;
			_targetMotion.CapZone = 100f;
			_targetMotion.CapSpeed = TARGET_MAX_SPEED;
			_targetMotion.Agility = TARGET_AGILITY;

			// Initialize FSM
			_state = State.S0;
			_subState = SubState.AwaitingHit;
			_subStateTimer = 0f;
			_hits = 0;

			SpawnCursor();
			SpawnTarget();

			// Hide system GUI
			Application.Cursor.Disable();
			Application.Picking.Disable();

			// Block interaction
			Application.GameControl.BlockInteraction(BlockOperations.Minigame);
		}
		
		// ---------------------------------------------------------------------
		// Callbacks
		// ---------------------------------------------------------------------
	    private bool OnClick(InputAction type, InputManager.InputState state, bool handled)
	    {
	        // Clicks count only during AwaitingHit and after the first second of a round. The hit
	        // radius is 0.2 times width plus height, so 100 by 100 gives 40. A miss still returns
	        // true, consuming the click.
	        if (_subState == SubState.AwaitingHit && _subStateTimer > 1f)
	        {
	            Vector3 lin = TargetScreenPos - _cursorMotion.Value;
	            float hitRadius = 0.2f * (_settings.TargetWidth + _settings.TargetHeight);
	            if (lin.magnitude < hitRadius)
	                TargetHit();
	            return true;
	        }
	        return false;
	    }

		public override void StopMinigame()
		{
			Debug.Log("DrunkenPunch stopped!");

	        // De-register input
	        Application.InputManager.UnRegisterAction(InputAction.MainAction, OnClick, 50);

			// Destroy Sprites
			_targetSprite.Destroy(Application.ResourceManager);
			_cursorSprite.Destroy(Application.ResourceManager);

			// Show system GUI
			Application.Cursor.Enable();
			Application.Picking.Enable();

			// Unblock interaction
			Application.GameControl.UnblockInteraction(BlockOperations.Minigame);

			// Grant achievement
			if (_hits == 5)
			{
				Application.Achievements.GrantSystemAchievement("mg_punch");
			}
		}

		public override void Pause()
		{
			base.Pause();
			_pause = true;

			if (_targetFX.Visible)
				_targetFX.Hide(false);
			_targetSprite.Hide(false);
			_targetTypo.Hide(false);
			_cursorSprite.Hide(false);

			Application.Cursor.Enable();
		}

		public override void Resume()
		{
			Application.Cursor.Disable();

			_targetSprite.Show(false);
			_targetTypo.Show(false);
			_cursorSprite.Show(false);

			_pause = false;
			
			base.Resume();
		}

		public override void Update()
		{
			if (_pause)
				return;

			_subStateTimer += UnityEngine.Time.deltaTime;

			if (_subState == SubState.AwaitingHit) {
				UpdateCursor();
				UpdateTarget();
				// After 6 seconds without a hit, the target fades and the round counts as missed.
				if (_subStateTimer >= TARGET_TIME_OUT)
				{
					_targetSprite.Hide(false);
					_targetTypo.Hide(false);
					_subState = SubState.FadeOut;
					_subStateTimer = 0f;
				}
			}
			else if (_subState == SubState.FadeOut) {
				UpdateCursor();
				if (_subStateTimer >= 1f)
				{
					// Advances without an event unless the new state is Done. The next round then
					// respawns only the target and leaves the cursor where it is.
					NextState(false);
					if (_state != State.Done)
					{
						_subState = SubState.AwaitingHit;
						_subStateTimer = 0f;
						SpawnTarget();
					}
				}
			}
			else if (_subState == SubState.FadeOutSequence) {
				UpdateFX();
				if (_subStateTimer >= 0.75f)
				{
					// Advances and sends the entry event; for example, a hit in S0 moves to S1 and
					// sends "seq01".
					NextState(true);
					_subState = SubState.AwaitingSequenceStart;
				}
			}
			else if (_subState == SubState.AwaitingSequenceStart) {
				// Waits for the sequence to become active before waiting for it to stop, so the
				// round does not restart in the frames before the sequence begins.
				if (Application.GameContext.SequencePlayer.IsActive)
					_subState = SubState.AwaitingSequenceStop;			
			}
			else if (_subState == SubState.AwaitingSequenceStop) {
				// After the last round (Done) no target is left to spawn; the logic stops the game.
				if (!Application.GameContext.SequencePlayer.IsActive && _state != State.Done)
				{
					_subState = SubState.AwaitingHit;
					_subStateTimer = 0f;
					// The cursor is respawned here because TargetHit hid it.
					SpawnCursor();
					SpawnTarget();
				}
			}
		}
		
		// ---------------------------------------------------------------------
		// FSM
		// ---------------------------------------------------------------------
		void NextState(bool success)
		{
			// Relies on the enum order S0 to S4, then Done. On reaching Done the event is sent
			// whether the last round was hit or missed.
			_state++;
			if (_state == State.Done || success) {
				SendEvent(_enterStateEvents[_state]);
			}
		}
		
		// ---------------------------------------------------------------------
		// GUI Events
		// ---------------------------------------------------------------------
		void SpawnCursor()
		{
			// Places the cursor at screen centre and sets its motion value, so the first chase
			// starts from there.
			Vector3 spawnPos = new Vector3(0.5f * Application.GuiSystem.Screen.Width, 0.5f * Application.GuiSystem.Screen.Height, 0f);
			_cursorMotion.Value = spawnPos;
			_cursorSprite.X = (int)spawnPos.x;
			_cursorSprite.Y = (int)spawnPos.y;
			_cursorSprite.Show(false);
		}


		public Vector3 TargetScreenPos { 
			get {
				// Midpoint of the sprite's screen corners, used for the hit and on-target tests in
				// screen space.
				return 0.5f * (_targetSprite.ScreenTopLeft + _targetSprite.ScreenBottomRight);
			}
		}


		void SpawnTarget()
		{
			Rect safeRect = Application.GuiSystem.SafeFrame.ScreenRect;

			// Direction from the cursor to a point at half the safe frame width and half the
			// cursor height. When the cursor is within 0.1 of that point, the direction falls back
			// to the positive x axis.
			Vector3 normToSpawn = new Vector3(0.5f * safeRect.width, 0.5f * _cursorSprite.Height) - _cursorMotion.Value;
			if (normToSpawn.magnitude > 0.1f) {
				normToSpawn.Normalize();
			} else {
				normToSpawn = new Vector3(1f, 0f);
			}

			// The target starts 300 units along that direction, set as its local position.
			Vector3 spawnPos = SPAWN_OFFSET * normToSpawn;
			_targetMotion.Value = spawnPos;
			_targetSprite.X = (int)spawnPos.x;
			_targetSprite.Y = (int)spawnPos.y;

			Debug.Log("Cursor: " + _cursorMotion.Value.x + " " + _cursorMotion.Value.y);
			Debug.Log("Target: " + _targetMotion.Value.x + " " + _targetMotion.Value.y);

			// A name with no matching target set leaves the previous textures in place.
			var targetName = _targetGfx[_state];
			var targetSettings = _settings.Targets.Where(t => t.Name == targetName).FirstOrDefault();
			if (targetSettings != null) {
				_targetSprite.TextureAtlas = targetSettings.Base;
				_targetFX.TextureAtlas = targetSettings.FX;
				_targetTypo.TextureAtlas = targetSettings.Typo;
			}
			
			_targetSprite.Show(false); // Visible from start
			_targetTypo.Show(false); // Visible from start
		}

		void UpdateTarget()
		{
			// Chases a point 200 units along the dodge direction. When the cursor is out of range
			// that direction is zero, so the target chases its own position.
			_targetMotion.Chase(_targetMotion.Value + 200 * this.GetAvoidDirection(), Time.deltaTime);
			Vector3 pos = _targetMotion.Value;

			_targetSprite.X = (int)pos.x;
			_targetSprite.Y = (int)pos.y;

			// Squashes the target along each axis by up to half at full speed: width 100 with
			// horizontal speed 850 gives 50, and the text, set halfway, gets 75.
			int nw = (int)(_settings.TargetWidth * (1 - 0.5f * Math.Abs(_targetMotion.SpeedVector.x) / TARGET_MAX_SPEED));
			int nh = (int)(_settings.TargetHeight * (1 - 0.5f * Math.Abs(_targetMotion.SpeedVector.y) / TARGET_MAX_SPEED));

			_targetSprite.Width = nw;
			_targetSprite.Height = nh;

			_targetTypo.Width = (int)Mathf.Lerp(_settings.TargetWidth, nw, 0.5f);
			_targetTypo.Height = (int)Mathf.Lerp(_settings.TargetHeight, nh, 0.5f);
		}

		void UpdateFX()
		{
			if (_subState == SubState.FadeOutSequence || _subState == SubState.AwaitingSequenceStart || _subState == SubState.AwaitingSequenceStop) {
				_targetMotion.Chase(Vector3.zero, Time.deltaTime);
				Vector3 pos = _targetMotion.Value;

				_targetSprite.X = (int)pos.x;
				_targetSprite.Y = (int)pos.y;

				// Grows the target with the square root of elapsed time: at 0.25 s the factor is 1
				// + 0.5 × 8 = 5 before the speed squash.
				int nw = (int)(_settings.TargetWidth * (1f + Mathf.Sqrt(_subStateTimer) * 8f - 0.5f * Math.Abs(_targetMotion.SpeedVector.x) / TARGET_MAX_SPEED));
				int nh = (int)(_settings.TargetHeight * (1f + Mathf.Sqrt(_subStateTimer) * 8f - 0.5f * Math.Abs(_targetMotion.SpeedVector.y) / TARGET_MAX_SPEED));

				_targetSprite.Width = nw;
				_targetSprite.Height = nh;

				_targetTypo.Width = (int)Mathf.Lerp(_settings.TargetWidth, nw, 0.5f);
				_targetTypo.Height = (int)Mathf.Lerp(_settings.TargetHeight, nh, 0.5f);

				// The burst widens by 1000 per second from half the target size, so width 100
				// gives 300 at 0.25 s.
				_targetFX.Width = (int)(0.5f * _settings.TargetWidth + _subStateTimer * 1000);
				_targetFX.Height = (int)(0.5f * _settings.TargetHeight + _subStateTimer * 1000);

				// Starts the burst's fade after a quarter second, once IsBlocking reports false.
				if (_subStateTimer > 0.25f && !_targetFX.IsBlocking())
					_targetFX.Hide(false);
			}
		}

		void SpawnFX()
		{
			// The burst appears at the target's current local position.
			_targetFX.X = _targetSprite.X;
			_targetFX.Y = _targetSprite.Y;
			_targetFX.Show(false);
		}

		void UpdateCursor()
		{
			if (Application.InputManager.IsController()) {
				// Controller - just follow input											
				Vector2 jsState = Application.InputManager.MainVector;
				// The stick's y is negated before use, and the stick is applied as a motion of up
				// to 600 units per second.
				jsState.y = jsState.y * -1f;
				_cursorMotion.DeltaChase(jsState * CONTROLLER_SPEED, Time.deltaTime);
			} else {
				// Cursor - follow actual cursor
				if (Application.Cursor.Position.HasValue)
					_cursorMotion.Chase(Application.Cursor.Position.Value, Time.deltaTime);
			}

			Vector3 pos = _cursorMotion.Value;

			Vector3 lin = TargetScreenPos - pos;
			float hitRadius = 0.2f * (_settings.TargetWidth + _settings.TargetHeight);
			// The cursor shows its on-target texture only while a hit is possible.
			if (lin.magnitude < hitRadius && _subState == SubState.AwaitingHit) {
				_cursorSprite.TextureAtlas = _settings.CursorOnTarget;
			} else {
				_cursorSprite.TextureAtlas = _settings.Cursor;
			}

			_cursorSprite.X = (int)pos.x;
			_cursorSprite.Y = (int)pos.y;
		}

		private Vector3 GetAvoidDirection()
		{
			Vector3 cursorPos = _cursorMotion.Value;
			Vector3 targetPos = 0.5f * (_targetSprite.ScreenTopLeft + _targetSprite.ScreenBottomRight);
			Vector3 t2c = targetPos - cursorPos;
			// The target dodges only while the cursor is within 350 units; otherwise the result is
			// zero.
			if (t2c.magnitude < TARGET_DODGE_RANGE) {
				Vector3 cursorDir = t2c + _cursorMotion.SpeedVector;

				// Calculate endpoint projected along direction, normalize
				Vector3 unitVec = cursorDir.normalized;
				// proj is the point nearest the target on the line from the cursor along its
				// heading (offset to the target plus cursor velocity). av points from that line to
				// the target, that is, sideways out of the cursor's path.
				Vector3 proj = cursorPos + unitVec * Vector3.Dot(unitVec, t2c);

				// Calculate avoid vector, normalize
				Vector3 av = targetPos - proj;
				Vector3 avoidDir = av.normalized;

				Vector3 targetPosLocal = new Vector3(_targetSprite.X, _targetSprite.Y);

				// Ensure net speed
				if (_targetMotion.SpeedVector.magnitude > 0f) {
					// A moving target keeps the direction it already moves in rather than
					// reversing.
					if (Vector3.Dot(_targetMotion.SpeedVector, avoidDir) < 0) {
						avoidDir = avoidDir * -1;
					}
				} else {
					// Resolve stationary cases
					if (Math.Abs(targetPosLocal.y) > ARENA_VR) {
						if (targetPosLocal.y * avoidDir.y > 0f)
							avoidDir = avoidDir * -1f;
					} else if (Math.Abs(targetPosLocal.x) > ARENA_HR) {
						if (targetPosLocal.x * avoidDir.x > 0f)
							avoidDir = avoidDir * -1f;
					}
				}
				return avoidDir;
			}
			return Vector3.zero;
		}
		
		private void TargetHit()
		{
			// Hits after the state reaches Done are ignored.
			if (_state != State.Done)
			{
				_subState = SubState.FadeOutSequence;
				_subStateTimer = 0f;
				SpawnFX();
				
				_targetSprite.Hide(false);
				_targetTypo.Hide(false);

				_cursorSprite.Hide(false);

				_hits++;
			}
		}
	}
}
