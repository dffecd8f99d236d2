/*
 * A Wii U input manager that installs a WiiUInputProvider whatever input type is requested.
 */
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.InputProvider;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU
{
    public class WiiUInputManager : InputManager
    {
        public WiiUInputManager( WiiUGameApplication application )
            : base( application )
        {
        }

        protected override void SetInputType( Config.InputType type )
        {
            _inputPovider = new WiiUInputProvider();
        }
    }
}
