/*
 * Points the input atlas and input icons at WiiU-specific GUI textures and always names "xbox" as
 * the resource override suffix. HasResourceOverride is inherited, so GetSpeech still tries the
 * suffix only while a controller is in use.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.StateChart.Engine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.ResourceData;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU
{
    public class WiiUResourceManager : ResourceManager
    {
        private WiiUGameApplication _application;

        public WiiUResourceManager(WiiUGameApplication application) : base(application)
        {
            _application = application;
        }

        internal override ImageAtlas GetInputAtlas()
        {
            return GetImageAtlas("Input/input_wiiu");
        }

        /// <summary>
        /// Icons resolve to Textures/Gui/input/wiiu/{id} through GetGuiTexture.
        /// </summary>
        internal override UnityEngine.Texture GetInputIcon(string id)
        {
            return GetGuiTexture(string.Format("input/wiiu/{0}", id));
        }

        public override string GetResourceOverride()
        {
            return "xbox";
        }
    }
}
