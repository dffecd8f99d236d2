/*
 * Connects the game-core avatar to its SceneCharacter in the Unity scene. On a context change it
 * sets itself as the avatar's view and moves its game-state-saving and interaction subscriptions
 * to the new context and control. Before a scene change it drops the visualization and stops a
 * moving avatar, and afterwards it looks up the avatar character's SceneCharacter. A movement
 * request goes to the visualization when one exists and is mobile; otherwise it reports Canceled
 * through MovementComplete at once. Completion callbacks report OK, and OnUpdate passes the
 * distance to the target to progress listeners.
 */
using System;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.Game.Core.States.Events;

using UnityEngine;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.View
{
	public class AvatarView : AbstractApplicationComponent, IAvatarView
	{
		SceneCharacter _visualization;
		/// <summary>
		/// visualization given by the scenemanager
		/// </summary>
		public SceneCharacter Visualization { get { return _visualization; } }
		
		public AvatarView(AbstractGameApplication app)
			: base(app)
		{
		}
		
		
		/// <summary>
		/// strange logic: 
		/// avatar will be given its visualization after 
		/// the SceneCharacter was created,
		/// we cannot expect when the scene object will be created
		/// so we take the scene object by changes.
		/// </summary>
		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
			// The visualization is set again only by SetCharacter, which OnSceneChanged calls.
			_visualization = null;
			if(oldContext != null)
			{
				oldContext.Avatar.View = null;
			}
			
			if(newContext != null)
			{
				newContext.Avatar.View = this;
			}
			
			if( oldContext != null) {
				oldContext.GameStateSaving -= OnGamestateSaving;
				// The control's handler is moved under the same null checks as the context's, so
				// oldControl and newControl are expected to be present whenever their contexts
				// are.
				oldControl.InteractableChanged -= OnInteractableChanged;
			}
			if( newContext != null ) {
				newContext.GameStateSaving += OnGamestateSaving;
				newControl.InteractableChanged += OnInteractableChanged;
			}
	    }
		
		void OnGamestateSaving( System.Xml.XmlDocument gamestate ) {
			var charnode = gamestate.SelectSingleNode("//currentcharacter") as System.Xml.XmlElement;
			if( charnode != null ) {
				// Written only when the visualization opts in through SerializePosition; otherwise
				// any position or rotation attributes already on the node are left as they are.
				if(_visualization != null && _visualization.SerializePosition) {
					var pos = _visualization.GameObject.transform.position;
					var rot = _visualization.GameObject.transform.rotation;
					// The three values are separated by single spaces and formatted with the
					// current culture's number format.
					charnode.SetAttribute("position", 
						String.Format("{0} {1} {2}", 
							pos.x,
							pos.y,
							pos.z)
						);
					// Quaternion components are written in the order x y z w.
					charnode.SetAttribute("rotation", 
						String.Format("{0} {1} {2} {3}", 
							rot.x,
							rot.y,
							rot.z,
							rot.w)
						);
				}
			}
        }

		void OnInteractableChanged (object sender, InteractionBlockEventArgs args)
		{
			if(args.MayInteract(BlockOperations.None) && _visualization != null) 
				_visualization.Unfocus();
		}
		
		public override void OnSceneChange (SceneChangeRequest request)
		{
			base.OnSceneChange (request);
			// The visualization is cleared before the scene changes, so no request reaches a
			// SceneCharacter of the old scene before OnSceneChanged looks up the new one.
			_visualization = null;
			if(Context!=null 
				&& Context.Avatar.IsMoving)
			{
				Context.Avatar.Stop();
			}
		}
		public override void OnSceneChanged(SceneChangeRequest request)
		{
			if(Context!=null) {
				SetCharacter(Context.Avatar.Character);
			}
		}
		
		public void RegisterMovementComplete(MoveCompleteHandler handler) {
			MovementComplete += handler;
		}

		
		public void UnregisterMovementComplete(MoveCompleteHandler handler) {
			MovementComplete -= handler;
		}
		private void NotifyDone() {
			MovementComplete.Invoke(MovementResult.OK);
		}
		
		private void NotifyCanceled() {
			MovementComplete.Invoke(MovementResult.Canceled);
		}
		
		
		/// <summary>
		/// Public field as well as the target of Register and Unregister, so listeners can
		/// subscribe either way.
		/// </summary>
		public EventUtil<MoveCompleteHandler> MovementComplete = new EventUtil<MoveCompleteHandler>();
		
		public void RegisterMoveProgress(MoveProgressHandler handler) {
			MovementProgress += handler;
		}

		
		public void UnregisterMoveProgress(MoveProgressHandler handler) {
			MovementProgress -= handler;
		}

		
		private EventUtil<MoveProgressHandler> MovementProgress = new EventUtil<MoveProgressHandler>();

		public override void OnUpdate () {
			if(MovementProgress.HasListeners && _visualization!=null) {
				// DistanceToTarget is read every frame, but only while someone listens.
				var delta = _visualization.DistanceToTarget;
				MovementProgress.Invoke(delta);
			}
		}
		void OnMotionCompleteCallback(ApplicationActionResult result) {
			NotifyDone();
		}
		public void Stop()
		{
			if(_visualization != null 
				&& _visualization.IsMobile)
			{
				_visualization.StopMove();
			}
			// Canceled is reported even when nothing was moving or there is no visualization.
			NotifyCanceled();
		}
		public void MoveToInteractionTarget (Asset targetAsset, float maxDistance)
		{
			// The target is looked up by asset id. If it is missing, or the avatar has no mobile
			// visualization, Stop reports Canceled.
			var sobj = Application.SceneManager.GetObject(targetAsset.Id);
			if(sobj != null 
				&& _visualization != null 
				&& _visualization.IsMobile)
			{
				// The goal is the target's move position, not the object's own position.
				_visualization.MoveCloseTo(sobj.GetMovePosition(), maxDistance, OnMotionCompleteCallback);
			}
			else 
			{
				Stop();
			}
		}
		
		public bool IsMoving { get {
			return _visualization != null && _visualization.IsMoving;
		} }
		
		public void MoveToPosition (string positionId)
		{
			if(_visualization != null && _visualization.IsMobile)
			{
				var position = Application.SceneManager.GetObject(positionId);
				if(position != null)
				{
					var t = position.GetMoveTransform();
					if(t != null)
					{
						// Uses both the position and the rotation of the target transform. A
						// missing visualization, an immobile one, an unknown id or a null
						// transform all fall through to NotifyCanceled.
						_visualization.MovePreciseTo(t.position, t.rotation, OnMotionCompleteCallback);
						return;
					}
				}
			}
			NotifyCanceled();
		}
		
		public void MoveToPosition(MovePosition pos)
		{
			if(_visualization!=null 
				&& _visualization.IsMobile) {
				var vec3 = new Vector3(pos.X, pos.Y, pos.Z);
				// Passes 0 to MoveCloseTo, where MoveCloseToPosition passes 0.1; that is the only
				// difference between the two.
				_visualization.MoveCloseTo(vec3, 0f, OnMotionCompleteCallback);
			} else {
				NotifyCanceled();
			}
		}
		
		public void MoveCloseToPosition (MovePosition pos)
		{
			if(_visualization!=null 
				&& _visualization.IsMobile) {
				var vec3 = new Vector3(pos.X, pos.Y, pos.Z);
				_visualization.MoveCloseTo(vec3, 0.1f, OnMotionCompleteCallback);
			} else {
				NotifyCanceled();
			}
		}
		
		/// <summary>
		/// Move using given directional motion
		/// </summary>
		public void MoveDirectly (IControllerAxisProvider axis)
		{
			if(_visualization != null 
				&& _visualization.IsMobile)
			{
				_visualization.MoveDirectly(axis, OnDirectMotionCompleteCallback);
			} else {
				NotifyCanceled();
			}
		}
		
		/// <summary>
		/// Direct movement also reports OK when it completes, through a callback of its own.
		/// </summary>
		void OnDirectMotionCompleteCallback(ApplicationActionResult result) {
			NotifyDone();
		}
		
		public void Focus(string assetId) {
			var sobj = Application.SceneManager.GetObject(assetId);
			if(_visualization != null
				&& sobj != null) {
				// A known asset gets focus, an unknown id unfocuses instead, and with no
				// visualization nothing happens.
				_visualization.Focus(sobj, true);
			} else if(_visualization != null) {
				_visualization.Unfocus();
			}
		}
		
		public void SetCharacter(Character avatarCharacter)
		{
			// A null character clears the visualization; otherwise the scene manager's character
			// with the same id is used.
			SceneCharacter sChar = avatarCharacter!=null ? Application.SceneManager.GetCharacter(avatarCharacter.Id) : null;
			_visualization = sChar;
		}
	}
}
