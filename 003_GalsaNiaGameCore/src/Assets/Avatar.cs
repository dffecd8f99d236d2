using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.States.Events;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// The character the player steers; movements go to its view, and without a view they do
    /// nothing.
    /// </summary>
    public class Avatar : GameComponent
    {
        public Avatar(GameContext context)
            : base(context)
        {
        }

        public Character Character { get; set; }

        public IAvatarView View { get; set; }

        public bool IsMoving
        {
            get { return View != null && View.IsMoving; }
        }

        public void MoveToPosition(MovePosition position)
        {
            if (View != null)
            {
                View.MoveToPosition(position);
            }
        }

        public void MoveCloseToPosition(MovePosition position)
        {
            if (View != null)
            {
                View.MoveCloseToPosition(position);
            }
        }

        public void MoveDirectly(IControllerAxisProvider axis)
        {
            if (View != null)
            {
                View.MoveDirectly(axis);
            }
        }

        public void Stop()
        {
            if (View != null)
            {
                View.Stop();
            }
        }

        /// <summary>
        /// Stops a running movement and lets go of the character.
        /// </summary>
        public void Reset()
        {
            if (IsMoving)
            {
                Stop();
            }
            Character = null;
        }
    }
}
