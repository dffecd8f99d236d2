using GalsaNia.Game.Core.Game;

namespace GalsaNia.Game.Core.States.Events
{
    /// <summary>
    /// What shows the avatar in the scene and moves it there.
    /// </summary>
    public interface IAvatarView
    {
        bool IsMoving { get; }
        void Stop();
        void MoveToPosition(MovePosition position);
        void MoveCloseToPosition(MovePosition position);
        void MoveDirectly(IControllerAxisProvider axis);
    }
}
