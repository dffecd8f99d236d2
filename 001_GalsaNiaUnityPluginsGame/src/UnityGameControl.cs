/*
 * Tracks which subsystems block player interaction, as a BlockOperations flag set. The set is
 * updated from dialog-system and sequence-player events subscribed in the constructor. Every real
 * change of the set raises InteractableChanged with the old and new flags. MayInteract tests the
 * set and ignores ActiveSequence only for non-controller input. The class also forwards avatar
 * movement requests to the context's avatar and raises ItemUsed after an item is used, autosaving
 * first when that is enabled.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using System;
using UnityEngine;
using Object = System.Object;

namespace GalsaNia.UnityPlugins.Game
{
    public class UnityGameControl : BaseGameControl
    {
        private AbstractGameApplication _application;
        private GameContext _context;
        /// <summary>
        /// A bit set where each subsystem owns one flag, so they block and unblock independently.
        /// </summary>
        private BlockOperations _blockOperations;

        public EventUtil<InteractableChangedHandler> InteractableChanged = new EventUtil<InteractableChangedHandler>();
        public EventUtil<ItemUsedHandler> ItemUsed = new EventUtil<ItemUsedHandler>();

        public UnityGameControl(AbstractGameApplication application, GameContext ctx)
            : base(ctx)
        {
            this._application = application;
            this._context = ctx;
            this._blockOperations = BlockOperations.None;

            // These handlers keep the dialog and sequence flags in step with those subsystems from
            // construction on.
            this._context.SequencePlayer.BlockingChanged += new ActionSequencePlayer.SequencePlayerBlockingChanged(OnSequencePlayerBlockingChanged);
            this._context.SequencePlayer.ActiveChanged += new ActionSequencePlayer.SequencePlayerActiveChanged(OnSequencePlayerActiveChanged);
            this._context.DialogSystem.ActiveChanged += new DialogSystem.DialogSystemActiveChanged(OnDialogSystemChanged);
        }

        public void Destroy()
        { 
            // After this, the movement methods that go through _context cannot be used.
            this._context = null;
            this.ItemUsed.Clear();
            this.InteractableChanged.Clear();
        }

        public override void UseUtem(ItemAsset item)
        {
            // The autosave runs before the item takes effect.
            if (this._application.ActionAutosave)
                this._application.SavegameManager.Autosave();

            base.UseUtem(item);
            // An empty argument array is passed because ItemUsedHandler takes no parameters.
            this.ItemUsed.Invoke(new object[0]);
        }

        public void MoveAvatarTo(Vector3 scenePos)
        {
            this._context.Avatar.MoveToPosition(new GalsaNia.Game.Core.Game.MovePosition(scenePos.x, scenePos.y, scenePos.z));
        }

        public void MoveAvatarCloseTo(Vector3 scenePos)
        {
            this._context.Avatar.MoveCloseToPosition(new GalsaNia.Game.Core.Game.MovePosition(scenePos.x, scenePos.y, scenePos.z));
        }

        public void MoveAvatarDirectly(GalsaNia.Game.Core.Game.IControllerAxisProvider axis)
        {
            // Direct control is ignored while the avatar is already moving.
            if (!this._context.Avatar.IsMoving)
                this._context.Avatar.MoveDirectly(axis);
        }

        internal bool IsAvatarMoving()
        {
            return this._context.Avatar.IsMoving;
        }

        /// <summary>
        /// ORs in the flag and raises the event only when the set changed; for example, blocking
        /// DialogSystem twice raises the event once.
        /// </summary>
        public void BlockInteraction(BlockOperations operation)
        {
            var prevFlags = this._blockOperations;
            this._blockOperations |= operation;
            if (this._blockOperations != prevFlags)
                RaiseInteractableChanged(prevFlags, this._blockOperations);
        }

        /// <summary>
        /// Clears the flag; clearing a flag that is not set leaves the set unchanged and raises
        /// nothing.
        /// </summary>
        public void UnblockInteraction(BlockOperations operation)
        {
            var prevFlags = this._blockOperations;
            this._blockOperations &= ~operation;
            if (this._blockOperations != prevFlags)
                RaiseInteractableChanged(prevFlags, this._blockOperations);
        }

        private void RaiseInteractableChanged(BlockOperations prev, BlockOperations now)
        {
            // Sequences count as abortable exactly when the input is not a controller, which
            // matches the choice made in MayInteract below.
            InteractableChanged.Invoke(new object[] { this, new InteractionBlockEventArgs(prev, now, !this._application.InputManager.IsController()) });
        }

        //Check wether the user is allowed to interact with the game ignoring BlockOperations.ActiveSequence flags. 
        //This is needed for making free camera possible whilst watching a sequence when using mouse/keyboard input. 
        //For gamepads free camera should be possible all the time _without_ interupting the advancement and blocking of sequences.
        public override bool MayInteract()
        {
            if (this._application.InputManager.IsController())
                return MayInteract(BlockOperations.None);
            else
                return MayInteract(BlockOperations.ActiveSequence);
        }
        /// <summary>
        /// Uses the same mask test as InteractionBlockEventArgs, but on the live flag set.
        /// </summary>
        public bool MayInteract(BlockOperations ignoreOperation)
        {
            return (this._blockOperations & ~ignoreOperation) == BlockOperations.None;
        }

        private void OnDialogSystemChanged(Object sender, DialogSystemActiveChangedEventArgs e)
        {
            if (e.Active)
                BlockInteraction(BlockOperations.DialogSystem);
            else
                UnblockInteraction(BlockOperations.DialogSystem);  
        }

        private void OnSequencePlayerActiveChanged(Object sender, SequencePlayerActiveChangedEventArgs e)
        {
            if (e.Active)
                BlockInteraction(BlockOperations.ActiveSequence);
            else
                UnblockInteraction(BlockOperations.ActiveSequence);   
        }

        private void OnSequencePlayerBlockingChanged(Object sender, SequencePlayerBlockingChangedEventArgs e)
        {
            if (e.Blocking)
                BlockInteraction(BlockOperations.BlockingSequence);
            else
                UnblockInteraction(BlockOperations.BlockingSequence);   
        }

        public delegate void InteractableChangedHandler(object sender, InteractionBlockEventArgs args);
        public delegate void ItemUsedHandler();
    }
}
