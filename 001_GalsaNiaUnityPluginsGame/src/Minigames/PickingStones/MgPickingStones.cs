using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.PickingStones
{
	[Minigame("minigames_nim")]
	public class MgPickingStones : AbstractMinigame, INimBoardContext
	{
		private enum State
		{
			Unknown,
			AiTurn,
			PlayerTurn,
			AiWin,
			PlayerWin,
			Stopped
		}
		private const float AI_SELECT_DELAY = 0.2f;
		private const float GAME_OVER_DELAY = 1.0f;
		private const float AI_THINK_DURATION = 0.6f;
		
		private GuiSprite _background;
		private NimGame _game;
		private List<List<GuiMarble>> _marbleRows;
		private PickingStonesSettings _settings;
		private Button _cancelBtn;
		private Button _readyBtn;
		
		private float _delayTime;
		
		private State _state;
		private bool _pause;

		public MgPickingStones(MinigameManager manager) : base(manager)
		{
		}

		public override void StartMinigame()
		{
			//NOTE: the minigame MUST block interactions if needed
			Application.GameControl.BlockInteraction(BlockOperations.Minigame);
			
			var task = PoolManager.Instance.GetPool<TaskPool>()
				.GetTypedAssetById("tasks_mg_nim");
			
			// The task property names who opens; when it is false, the AI makes the first move.
			var natesMove = !(bool)task.GetLogic().GetProperty("nate_start");
			
			//load settings
			_settings = Application.ResourceManager.GetResource<PickingStonesSettings>("GUI/Minigames/PickingStones/Settings");
			
			//create game model object
			_game = new NimGame();
			// Four rows give sizes 1, 3, 5 and 7, seven marble rows.
			_game.NewGame(4);
			
			//create background
			_background = Application.GuiElementFactory.CreatePropertyBound<GuiSprite>("Minigames/PickingStones/Background", Application.GuiSystem.Screen);
			// The background draws in front of the ingame layer; each marble sits one step in
			// front of it so it stays visible above the background.
			_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame) + 25;
			_background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f));
			_background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f));
			_background.Visible = false;
			_background.Pickable = false;
			_background.Substantial = false;
			// The background is destroyed only once its fade-out has finished and the state is
			// Stopped, so a hide caused by Pause never destroys it.
			_background.OnEffectDone += OnBackgroundFXDoneHandler;
			_background.Show();

			//create UI elements
			_cancelBtn = Application.GuiElementFactory.CreatePropertyBound<Button>("Minigames/PickingStones/CancelBtn", this._background);
			_cancelBtn.OnClicked += OnCancelClickedHandler;
			
			_readyBtn = Application.GuiElementFactory.CreatePropertyBound<Button>("Minigames/PickingStones/ReadyBtn", this._background);
			_readyBtn.OnClicked += OnReadyClickedHandler;

			//create and arrange marbles
			PlaceMarbles();
			
			// The model has already removed the AI's stones here, but the marbles are still
			// visible; Update then selects them one at a time until each row's visible, unselected
			// count matches the model.
			if(natesMove)
			{
				//AI starts
				_game.PlayAiTurn();
				_state = State.AiTurn;
			}
			else
			{
				//start controll
				_state = State.PlayerTurn;
				if (Application.InputManager.IsController())
				{
					Application.GuiSystem.ControllerPicking = GuiSystem.ControllerPickingMode.BestFit;
				}
			}
		}
		
		public override void StopMinigame()
		{
			// The base class is stopped first, then the interaction block set in StartMinigame is
			// released.
			base.StopMinigame();
			
			//NOTE: stop minigame must unblock the blocked operations
			Application.GameControl.UnblockInteraction(BlockOperations.Minigame);
			
			if (Application.InputManager.IsController())
			{
				// Controller picking goes back to Orthogonal, undoing the BestFit mode that was
				// set for the player's turn.
				Application.GuiSystem.ControllerPicking = GuiSystem.ControllerPickingMode.Orthogonal;
				Application.GuiSystem.ClearPicking();
			}
			
			// Setting Stopped before Hide lets the fade-out handler destroy the background, and
			// Cancel stops sending quit.
			_state = State.Stopped;
			this._background.Hide();
		}
		
		public override void Pause()
		{
			base.Pause();
			_pause = true;
			this._background.Hide();
		}
		
		public override void Resume()
		{
			// Resume undoes Pause in reverse order: the local flag is cleared and the background
			// shown before the base resumes.
			_pause = false;
			this._background.Show();
			base.Resume();
		}
		
		private void EnsureFirstPickable()
		{
			if (Application.GameControl.MayInteract(BlockOperations.Minigame)  
			    && !Application.GuiSystem.HasPicks())
			{
				// If every marble is hidden, first is null and null is passed on to PickDrawable.
				var first = _marbleRows.SelectMany(list => list).Where(marble => marble.Visible).FirstOrDefault();
				Application.GuiSystem.ClearPicking();
				Application.GuiSystem.PickDrawable(first);
			}
		}

		private void PlaceMarbles()
		{
			_marbleRows = new List<List<GuiMarble>>();
			for(int iRow = 0; iRow < _game.RowCount; iRow++)
			{
				List<GuiMarble> row = new List<GuiMarble>();
				_marbleRows.Add(row);
				
				//create each marble
				for(int iMarble = 0; iMarble < _game.GetRow(iRow); iMarble++)
				{
					GuiMarble spawn = SpawnMarble(iRow, iMarble);
					
					// A marble with no position in its bound properties falls back to a 120-unit
					// grid; for example, row 2, marble 3 lands at (360, 240).
					if(spawn.X == 0 && spawn.Y == 0)
					{
						//apply auto layout
						spawn.X =  iMarble * 120;
						spawn.Y =  iRow * 120;
					}
					
					row.Add(spawn);
				}
			}
		}

		private void OnBackgroundFXDoneHandler(object sender, System.EventArgs args)
		{
			if(sender == _background && _state == State.Stopped)
			{
				Application.GuiElementFactory.Destroy(this._background);
			}
		}
		private void OnReadyClickedHandler(object sender, System.EventArgs args)
		{
			EndTurn();
		}
		

		private void EndTurn ()
		{
			// The selection is taken once, before the Hide calls below, and only from visible
			// marbles, so the count and row used here are those of this turn's selection.
			IEnumerable<GuiMarble> selected = _marbleRows.SelectMany(list => list).Where(marble => marble.Visible && marble.IsSelected()).ToList();
			if(selected.Any())
			{
				if(_state == State.AiTurn || _state == State.PlayerTurn)
				{
					//disappear selected marbles
					foreach ( GuiMarble marble in selected ) 
					{
						marble.Hide();
					}
					
					// During AI turns the model was already updated by PlayAiTurn, so only the
					// visuals are changed here.
					if(_state == State.PlayerTurn)
					{
						//player took some
						this._game.Take (selected.First().Row, selected.Count());
						this._game.EndTurn();
						
						//check game end conditions
						if(this._game.IsEmpty())
						{
							//you lost if you made the last move
							_state = State.AiWin;
							_delayTime = GAME_OVER_DELAY;
							
							Debug.Log("YOU LOSE!");
							return;
						}
						
						//AI turn
						this._game.PlayAiTurn();
						_state = State.AiTurn;
						// This wait gives a pause before the AI starts selecting marbles.
						_delayTime = AI_THINK_DURATION;
					}
					else
					{
						//ending AI round
						if(_game.IsEmpty())
						{
							//you win if you win the round with your next move :)
							_state = State.PlayerWin;
							_delayTime = GAME_OVER_DELAY;
							
							Debug.Log("YOU WIN!");

							return;
						}
						
						//reset back to controll
						_state = State.PlayerTurn;
					}
				}
			}
		}

		public override void Update ()
		{
			// While paused, Update does nothing, and the delay timer is held too.
			if(_pause) return;
			
			if(_delayTime > 0)
			{
				_delayTime -= Time.deltaTime;
				return;
			}
			
			if (Application.InputManager.IsController())
			{
				EnsureFirstPickable();
			}
			
			if(_state == State.AiTurn)
			{
				for(int i = 0; i < _game.RowCount; i++)
				{
					var canSelect = _marbleRows[i].Where(marble => marble.Visible && !marble.IsSelected());
					// When more marbles are visible in a row than the model has left, the AI took
					// from this row; one is selected per step. For example, 7 visible against a
					// model count of 4 gives three steps of 0.2 s each.
					if(canSelect.Count() > _game.GetRow(i))
					{
						//select marble and wait for a short time
						canSelect.First().CurrentState = GuiMarble.State.Selected;
						_delayTime = AI_SELECT_DELAY;
						return; //try again next update
					}
				}
				
				//if no more marbles can be selected, end AI turn
				EndTurn();
			}
			else if(_state == State.PlayerWin || _state == State.AiWin)
			{
				if(_state == State.PlayerWin)
				{
					//send win event
					this.SendEvent("win");
				}
				else
				{
					//send lose event
					this.SendEvent("lose");
				}
				
				// Moving to Stopped makes sure the win or lose event is sent only once.
				_state = State.Stopped;
			}
		}

		private void OnCancelClickedHandler(object sender, System.EventArgs args)
		{
			//forward quit request
			if (_state != State.Stopped)
			{
				this.SendEvent("quit");
			}
		}

		private GuiMarble SpawnMarble(int iRow, int iMarble)
		{
			var name = "R" + iRow + "M" + iMarble;
			
			var marbleSpawn = Application.GuiElementFactory
				.CreatePropertyBound<GuiMarble>("Minigames/PickingStones/Marbles/"+name, this._background);
			marbleSpawn.ZDepth = _background.ZDepth - 1;
			
			marbleSpawn.Row = iRow;
			marbleSpawn.SharedSettings = _settings;
			marbleSpawn.BoardContext = this;
			marbleSpawn.AddHideEffect(EffectFactory.AlphaFadeOut(0.3f));

			marbleSpawn.Visible = true;
			marbleSpawn.Substantial = false;
			
			return marbleSpawn;
		}

		public bool IsPickable(GuiMarble marble)
		{
			// Marbles can be picked only on the player's turn.
			if(_state != State.PlayerTurn) return false;
			
			//check if player selected any marbles in another row
			List<GuiMarble> myRow = _marbleRows.First(row => row.Contains(marble));
			bool selectedFromOtherRow = _marbleRows.Where(row => row != myRow)
			                           		.Any(row => row.Any(m => m.IsSelected()));
			
			//only block interactions, if marble was NOT clicked and from OTHER rows
			return !selectedFromOtherRow;
		}
	}
}
