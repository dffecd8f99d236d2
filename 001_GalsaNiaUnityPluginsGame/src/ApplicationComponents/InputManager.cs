/*
 * Turns per-frame input from a swappable provider into game reactions and handler callbacks.
 * OnUpdate polls the provider and routes a main or secondary action to the GUI, sequences, items
 * or avatar movement. It then fires edge-triggered vector and trigger events and dispatches each
 * registered action to its handlers in priority order. Handler registration and removal are queued
 * and only applied at the end of an update pass, so callers may change handlers from inside a
 * callback. The provider is chosen from the config at Init and replaced when the input type
 * changes or a controller is constrained.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// The InputManager is supposed to manage the interaction between the player and the system.<br/>
	/// Input that is processed and evaluated by the InputManager may trigger either direct game reactions (ingame) like movements of the player character<br/>
	/// or indirect triggering of Sequences. Also here, we put in the general/gameplay decisions on how to handle specific actions<br/>
	/// and the code to place characters at the mouse click/touch position.<br/>
	/// </summary>
	[RequireApplicationComponent(typeof(Config))]
	public class InputManager : AbstractApplicationComponent
	{
		public const float THRESHOLD_BESTFIT = 0.5f;
		/// <summary>
		/// These form a hysteresis band for the axis events: a value must exceed 0.8 to fire and
		/// fall below 0.2 to re-arm, so jitter around one value can't fire repeatedly.
		/// </summary>
		public const float THRESHOLD_LOWER = 0.2f;
		public const float THRESHOLD_UPPER = 0.8f;
		
		/// <summary>
		/// One registration. Entries are matched by the triple of action, handler and priority.
		/// </summary>
		private class InputEntity
		{
			public readonly int priority;
			public readonly InputAction action;
			public readonly InputActionHandler handler;
			
			public InputEntity(int priority, InputAction action, InputActionHandler handler)
			{
				this.priority = priority;
				this.action = action;
				this.handler = handler;
			}
		}
		/// <summary>
		/// The handled argument tells whether an earlier handler in the same dispatch already
		/// returned true; the return value reports whether this handler handled the input.
		/// </summary>
		public delegate bool InputActionHandler(InputAction type, InputState state, bool handled);
		public enum InputState
		{
			Activated,
			Deactivated,
			/// <summary>
			/// All these aliases share the value of Activated, so they compare equal to it; only
			/// Deactivated is distinct.
			/// </summary>
			Started = Activated,
			Down = Activated,
			Pressed = Activated,
			Began = Activated
		}

		public EventUtil<System.Action<Vector2>> OnMainVectorChanged = new EventUtil<System.Action<Vector2>>();
		public EventUtil<System.Action<Vector2>> OnSecondaryVectorChanged = new EventUtil<System.Action<Vector2>>();
		public EventUtil<System.Action<float>> OnTriggerAxisChanged = new EventUtil<System.Action<float>>();
		public EventUtil<System.Action> OnInputDone = new EventUtil<System.Action>();
		
		/// <summary>
		/// Latches for the edge-triggered events: set once an event fires, cleared when the value
		/// drops below THRESHOLD_LOWER.
		/// </summary>
		private bool _mainVectorChanged;
		private bool _secondaryVectorChanged;
		private bool _triggerAxisChanged;
		private bool _paused;
		
		/// <summary>
		/// Pending changes are applied after dispatch in OnUpdate, because adding or removing
		/// entries while _actionHandler or its lists are being enumerated would throw.
		/// </summary>
		private List<InputEntity> _handlerToRegister = new List<InputEntity>();
		private List<InputEntity> _handlerToUnRegister = new List<InputEntity>();
		/// <summary>
		/// Each list is sorted ascending by priority, so lower numbers are called first.
		/// </summary>
		private Dictionary<InputAction, List<InputEntity>> _actionHandler = new Dictionary<InputAction, List<InputEntity>>();
		
		protected AbstractInputProvider _inputPovider;

		public InputManager(AbstractGameApplication application) : base(application)
		{
		}

		public override void Init()
		{
			// Creates the provider from the loaded config; until a provider exists the vector
			// properties return neutral values.
			SetInputType(Application.Config.Data.Input);
			base.Init();
		}

		public override void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
		{
			// A change of input type replaces the provider, which also discards any provider set
			// by ConstrainController.
			if(oldConfig == null && newConfig != null || oldConfig.Input != newConfig.Input)
			{
				SetInputType(newConfig.Input);
			}
		}

		public override void OnSceneChanged(SceneChangeRequest request)
		{
			SetComponentBehaviours(this);
			base.OnSceneChanged(request);
		}
		
		/// <summary>
		/// A pending unregistration of the same triple is cancelled first. If the triple is then
		/// still active or already queued, nothing more is added, so duplicates cannot arise.
		/// Example: unregister and then register in one frame leaves the handler active and
		/// unchanged.
		/// </summary>
		public void RegisterAction(InputAction action, InputActionHandler handler, int priority = 50)
		{
			InputEntity existed = _handlerToUnRegister.Find(delegate(InputEntity ie)
			{
				return (ie.handler == handler) && (ie.action == action) && (ie.priority == priority);
			});
			if(existed != null)
				_handlerToUnRegister.Remove(existed);
			
			existed = null;
			if(_actionHandler.ContainsKey(action))
			{
				existed = _actionHandler[action].Find(delegate(InputEntity ie)
				{
					return (ie.priority == priority) && (ie.action == action) && (ie.handler == handler);
				});
			}
			
			if (existed == null && _handlerToRegister.Find(delegate(InputEntity ie)
			{
				return (ie.handler == handler) && (ie.action == action) && (ie.priority == priority);
			}) == null)
			{
				_handlerToRegister.Add(new InputEntity(priority, action, handler));
			}
		}
		
		/// <summary>
		/// This mirrors RegisterAction: a still-queued registration is simply dropped, otherwise an
		/// active entry is queued for removal. Unknown triples are ignored.
		/// </summary>
		public void UnRegisterAction(InputAction action, InputActionHandler handler, int priority = 50)
		{
			InputEntity existed = _handlerToRegister.Find(delegate(InputEntity ie)
			{
				return (ie.handler == handler) && (ie.action == action) && (ie.priority == priority);
			});
			if(existed != null)
				_handlerToRegister.Remove(existed);
			
			if(existed == null && _actionHandler.ContainsKey(action))
			{
				existed = _actionHandler[action].Find(delegate(InputEntity ie)
				{
					return (ie.priority == priority) && (ie.action == action) && (ie.handler == handler);
				});
				if(existed != null)
				{
					_handlerToUnRegister.Add(existed);
				}
			}
		}
		
		private void _RegisterAction(InputEntity entity)
		{
			if(!_actionHandler.ContainsKey(entity.action))
			{
				_actionHandler.Add(entity.action, new List<InputEntity>());
			}
			_actionHandler[entity.action].Add(entity);
			// List.Sort is not stable, so handlers with equal priority have no guaranteed relative
			// order.
			_actionHandler[entity.action].Sort((a, b) => a.priority - b.priority);
		}
		
		private void _UnRegisterAction(InputEntity entity)
		{
			if(_actionHandler.ContainsKey(entity.action) && _actionHandler[entity.action].Contains(entity))
			{
				_actionHandler[entity.action].Remove(entity);
			}
		}
		
		/// <summary>
		/// Any type other than Controller falls back to the classic provider.
		/// </summary>
		protected virtual void SetInputType(Config.InputType type) 
		{
			switch (type)
			{
			case Config.InputType.Controller:
				_inputPovider = new ControllerInputProvider();
				break;
			default:
				_inputPovider = new ClassicInputProvider();
				break;
			}
		}

		/// <summary>
		/// Null when there is no provider or when the provider reports no cursor.
		/// </summary>
		public Vector2? CursorPosition
		{
			get
			{
				return _inputPovider == null ? null : _inputPovider.GetCursorPosition();
			}
		}

		public Vector2 MainVector
		{
			get
			{
				return _inputPovider == null ? Vector2.zero : _inputPovider.GetMainVector();
			}
		}

		public Vector2 SecondaryVector
		{
			get
			{
				return _inputPovider == null ? Vector2.zero : _inputPovider.GetSecondaryVector();
			}
		}

		public float TriggerAxis
		{
			get
			{
				return _inputPovider == null ? 0.0f : _inputPovider.GetTriggerAxis();
			}
		}

		public override void OnUpdate()
		{
			
			// While the debug view is enabled, all input is ignored, including the DebugKeys
			// update at the end.
			if(Application.DebugView != null && Application.DebugView.Enabled)
				return ;
			if(_inputPovider != null)
			{
				// in level editor, clicks must be used for UI interaction exclusively
				if(Application.DebugView == null
				   || !CursorPosition.HasValue || !CursorPosition.HasValue || !Application.DebugView.IsClipping(CursorPosition.Value))
				{
					// This block runs only when the cursor is not over a clipping debug-view area.
					// On other frames the provider is not polled and queued handler changes stay
					// pending.
					_inputPovider.Update();
					
					// handle approbate InputActions
					
					if(_inputPovider.IsActionActivated(InputAction.MainAction))
					{
						// Main action, secondary action and direct controller movement are
						// exclusive within a frame, in that order of precedence.
						HandleMainAction();
					}
					else
						if(_inputPovider.IsActionActivated(InputAction.SecondaryAction))
					{
						HandleSecondaryAction();
					}
					else if(IsController())
					{
						HandleDirectInput();
					}
					    
					if(OnMainVectorChanged != null)
					{
						// Example: a magnitude of 0.9 fires once and latches; 0.5 on later frames
						// does nothing; 0.1 re-arms; another 0.9 fires again.
						if(MainVector.magnitude > THRESHOLD_UPPER && !_mainVectorChanged)
						{
							OnMainVectorChanged.Invoke(MainVector);
							_mainVectorChanged = true;
						}
						else if(MainVector.magnitude < THRESHOLD_LOWER && _mainVectorChanged)
						{
							_mainVectorChanged = false;
						}
					}
					
					if(OnSecondaryVectorChanged != null)
					{
						if(SecondaryVector.magnitude > THRESHOLD_UPPER && !_secondaryVectorChanged)
						{
							OnSecondaryVectorChanged.Invoke(SecondaryVector);
							_secondaryVectorChanged = true;
						}
						else if(SecondaryVector.magnitude < THRESHOLD_LOWER && _secondaryVectorChanged)
						{
							_secondaryVectorChanged = false;
						}
					}
					
					if(OnTriggerAxisChanged != null)
					{
						// The trigger is compared by absolute value, so both directions fire.
						if(Mathf.Abs(TriggerAxis) > THRESHOLD_UPPER && !_triggerAxisChanged)
						{
							OnTriggerAxisChanged.Invoke(TriggerAxis);
							_triggerAxisChanged = true;
						}
						else if(Mathf.Abs(TriggerAxis) < THRESHOLD_LOWER && _triggerAxisChanged)
						{
							_triggerAxisChanged = false;
						}
					}
					
					// If an action is activated and deactivated in the same frame, its handlers
					// receive Activated first and then Deactivated.
					foreach(KeyValuePair<InputAction, List<InputEntity>> handlers in _actionHandler)
					{
						if(_inputPovider.IsActionActivated(handlers.Key))
						{
							UpdateInputHandler(handlers, InputState.Activated);
						}
						if(_inputPovider.IsActionDeactivated(handlers.Key))
						{
							UpdateInputHandler(handlers, InputState.Deactivated);
						}
					}
					
					// handle register/unregister
					if(_handlerToRegister.Count > 0)
					{
						// Registrations are applied before unregistrations. An entry can't sit in
						// both queues, because each public method removes the opposite pending
						// entry or only queues a removal for an active one.
						foreach(InputEntity entity in _handlerToRegister)
						{
							_RegisterAction(entity);
						}
						_handlerToRegister.Clear();
					}
					if(_handlerToUnRegister.Count > 0)
					{
						foreach(InputEntity entity in _handlerToUnRegister)
						{
							_UnRegisterAction(entity);
						}
						_handlerToUnRegister.Clear();
					}
				}
				
				// handle input done
				if(_inputPovider.HasActiveActions() || MainVector.magnitude > THRESHOLD_UPPER 
					|| SecondaryVector.magnitude > THRESHOLD_UPPER || Mathf.Abs(TriggerAxis) > THRESHOLD_UPPER)
				{
					// This fires on every frame while any action is active or any axis is beyond
					// the upper threshold, not only on change. It also fires on frames where the
					// cursor was over the debug view.
					OnInputDone.Invoke();
				}
			}
			DebugKeys.Update(Application);
		}
		
		/// <summary>
		/// Every handler is called whatever the earlier results were; the flag only informs later
		/// handlers. Example: results false, true, false pass handled values false, false, true.
		/// </summary>
		private static void UpdateInputHandler(KeyValuePair<InputAction, List<InputEntity>> handlers, InputState inputState)
		{
			bool used = false;
			bool current;
			foreach (InputEntity entity in handlers.Value)
			{
				current = entity.handler.Invoke(handlers.Key, inputState, used);
				used = used ? true : current;
			}
		}
		
		private void HandleDirectInput()
		{
			// Direct movement needs a control that allows interaction and the ingame state. A new
			// move starts only above magnitude 0.2 and while the avatar is not already moving.
			if(Control == null || !Control.MayInteract() || Application.ApplicationState != ApplicationState.Ingame)
				return ;
			if(MainVector.magnitude > THRESHOLD_LOWER && !Control.IsAvatarMoving())
			{
				Control.MoveAvatarDirectly(GetControllerAxisProvider());
			}
		}
		
		/// <summary>
		/// Consumers are checked in order, and the first one that takes the click ends processing:
		/// GUI, book view, sequences, dialog, then item use or avatar movement.
		/// </summary>
		protected void HandleMainAction()
		{
			// handle gui to hit top 'handler'
			if(Application.GuiSystem.Clicked())
			{
				return ;
			}
			
			if(Application.BookView.Clicked())
			{
				return ;
			}
			
			if(Control == null) return;
			
			// handle abort sequence (e.g. video)
			if(Context.SequencePlayer.IsActive)
			{
				// A non-blocking sequence with non-controller input is aborted and the click
				// continues to items or movement. Otherwise the sequence is skipped and the click
				// is consumed.
				if(!Context.SequencePlayer.IsBlocking && !IsController())
				{
					Context.SequencePlayer.AbortSequence(-1);
				}
				else
				{
					Context.SequencePlayer.Skip();
					return;
				}
			}
			
			// handle dialog to abort fast forward
			if(Context.DialogSystem.IsActive)
			{
				// Cancel the mouse click
				return;
			}
			
			// The hovered item takes precedence. Moving to a picked position needs an empty hand,
			// the ingame state and a hit from picking.
			if(Context.MouseOverItem != null)
			{
				Control.UseCurrentItem();
			}
			else if(Context.MouseOverItem == null && Context.HandItem == null 
				    && Application.ApplicationState == ApplicationState.Ingame)
			{
				Vector3? clickNavPosition = Application.Picking.PickPosition();
				if (clickNavPosition.HasValue)
				{
					Control.MoveAvatarCloseTo(clickNavPosition.Value);
				}
			}
		}

		void HandleSecondaryAction()
		{
			if(Context == null || Control == null)
				return ;
			
			if (!Control.MayInteract(BlockOperations.Gui | BlockOperations.Inventory))
				return ;
			
			// Dropping a held item takes precedence over examining the hovered item.
			if (Context.HandItem != null)
			{
				Control.SetHandItem(null);
			}
			else if (Context.MouseOverItem != null)
			{
				Control.ExamineCurrentItem();
			}
		}
		
		#region controller specific functions
		
		internal bool IsController()
		{
			return Application.Config.Data.Input == Config.InputType.Controller;
		}
		
		protected virtual IControllerAxisProvider GetControllerAxisProvider()
		{
			return new UnityControllerAxisProvider(this);
		}
		
		/// <summary>
		/// The constrained provider stays in place until a config change of input type replaces it.
		/// </summary>
		internal virtual void ConstrainController(int axisIndex, int buttonIndex)
		{
			Debug.Log("Constring Input to: " + axisIndex + " " + buttonIndex);
			_inputPovider = new ConstrainedControllerInputProvider(axisIndex, buttonIndex);
		}
		
		#endregion
		
	}
}
