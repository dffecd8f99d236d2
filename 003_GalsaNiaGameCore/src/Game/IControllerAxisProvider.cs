using Pixelpracht.Geometry2D;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Stick input for moving the avatar directly.
    /// </summary>
    public interface IControllerAxisProvider
    {
        Vector2D QueryLeftStick();
        bool Enabled();
    }
}
