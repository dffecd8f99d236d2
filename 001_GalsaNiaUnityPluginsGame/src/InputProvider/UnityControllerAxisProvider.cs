/*
 * Adapts the InputManager to the core game's controller axis interface. The main vector serves as
 * the left stick and the secondary vector as the right stick, both converted to Pixelpracht
 * vectors. The provider is enabled only while the manager's control allows interaction.
 */
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.InputProvider
{
    public class UnityControllerAxisProvider : IControllerAxisProvider
    {
        private InputManager _mgr;

        public UnityControllerAxisProvider(InputManager mgr)
        {
            this._mgr = mgr;
        }

        public Pixelpracht.Geometry2D.Vector2D QueryLeftStick()
        {
            return this._mgr.MainVector.ToPixelprachtVector();
        }

        public Pixelpracht.Geometry2D.Vector2D QueryRightStick()
        {
            return this._mgr.SecondaryVector.ToPixelprachtVector();
        }

        public bool Enabled()
        {
            return this._mgr.Control.MayInteract();
        }
    }
}
