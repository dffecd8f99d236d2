using GalsaNia.Game.Core.Animation;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.GameOperations;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Util.Validation;
using GalsaNia.StateChart.Engine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.Animations;
using GalsaNia.UnityPlugins.Game.CharacterSystem;
using GalsaNia.UnityPlugins.Game.GameApplications;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Controls;
using GalsaNia.UnityPlugins.Game.GUI.Parsing;
using GalsaNia.UnityPlugins.Game.GUI.Parsing.Controls;
using GalsaNia.UnityPlugins.Game.GUI.Parsing.Desc;
using GalsaNia.UnityPlugins.Game.GUI.Parsing.Desc.Controls;
using GalsaNia.UnityPlugins.Game.GUI.Parsing.Exceptions;
using GalsaNia.UnityPlugins.Game.GUI.Parsing.Types;
using GalsaNia.UnityPlugins.Game.GUI.Parsing.Types.Lexing;
using GalsaNia.UnityPlugins.Game.GUI.Parsing.Types.Parsing;
using GalsaNia.UnityPlugins.Game.GUI.Properties;
using GalsaNia.UnityPlugins.Game.GUI.View;
using GalsaNia.UnityPlugins.Game.Image;
using GalsaNia.UnityPlugins.Game.Input;
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.LabParameter;
using GalsaNia.UnityPlugins.Game.Logging;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.ResourceData;
using GalsaNia.UnityPlugins.Game.Sprite;
using GalsaNia.UnityPlugins.Game.SoundSystem;
using GalsaNia.UnityPlugins.Game.StateMachine;
using GalsaNia.UnityPlugins.Game.StateMachine.Choice;
using GalsaNia.UnityPlugins.Game.StateMachine.Exceptions;
using GalsaNia.UnityPlugins.Game.StateMachine.Initializer;
using GalsaNia.UnityPlugins.Game.StateMachine.XmlParsing;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.Util.Geometry2D;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU
{
    /// <summary>
    /// Input icons and the atlas come from Wii U paths, and controller-variant speech clips are
    /// always preferred.
    /// </summary>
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

        internal override UnityEngine.Texture GetInputIcon(string id)
        {
            return GetGuiTexture(string.Format("input/wiiu/{0}", id));
        }

        /// <summary>
        /// Always returns the suffix, but it applies only where HasResourceOverride reports a
        /// controller, since GetSpeech checks that first.
        /// </summary>
        public override string GetResourceOverride()
        {
            return "xbox";
        }
    }
}
