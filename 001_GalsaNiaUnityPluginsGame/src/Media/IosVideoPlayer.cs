/*
 * A video player whose Canves is always null, so the base Play never attaches the screen sprite or
 * disables the cursor, and only the speech, sfx and subtitle handling runs.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Media
{
    public class IosVideoPlayer : AbstractVideoPlayer
    {
        public override Texture Canves
        {
            get { return null; }
        }
        
        public IosVideoPlayer(AbstractGameApplication application)
            :base(application)
        {}
    }
}
