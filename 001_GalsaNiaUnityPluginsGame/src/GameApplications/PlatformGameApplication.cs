/*
 * Defines an abstract platform application base and a Wii U application built on it. The Wii U
 * class creates its own storage, second-screen GUI system, screen handler and video player in
 * CreateApplicationComponents. For many generic component types, InstantiateComponent returns a
 * platform-specific implementation instead. AppPostInit then builds a background and a message
 * label on the secondary GUI system, so it depends on that component already existing. Fixed
 * overrides set the text scale, force garbage collection, report no debug level and choose the
 * data path depending on whether the game runs in the editor.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.PS3;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.WiiU;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.Util;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.Consoles;

namespace GalsaNia.UnityPlugins.Game.GameApplications
{
    public abstract class PlatformGameApplication : AbstractGameApplication
    {
        protected PlatformGameApplication()
            : base()
        {
        }
    }
    public class WiiUGameApplication : PlatformGameApplication
    {
        private GalsaNia.UnityPlugins.Game.GUI.GuiSprite _secondaryScreenBackground;
        private GalsaNia.UnityPlugins.Game.GUI.Label _label;

        public override bool ForceGarbageCollector
        {
            get
            {
                return true;
            }
        }

        public WiiUStorageManager Storage{ get; private set; }

        public GalsaNia.UnityPlugins.Game.ApplicationComponents.GuiSystem SecondaryGuiSystem { get; private set; }

        public WiiUScreenHandler ScreenHandler { get; private set; }

        public override float TextScale
        {
            get
            {
                return 1.5f;
            }
        }

        protected override void AppPostInit()
        {
            base.AppPostInit();
            if (GetDebugLevel() >= DebugLevel.Editor)
            {
                UnityEngine.GameObject go = new UnityEngine.GameObject("debug");
                // The debug object is parented to the generated root with zero local offset and
                // identity rotation, so it sits exactly at the root.
                go.transform.parent = GeneratedGameObject.transform;
                go.transform.localPosition = UnityEngine.Vector3.zero;
                go.transform.localRotation = UnityEngine.Quaternion.identity;

                this.DebugView = go.AddComponent<GalsaNia.UnityPlugins.Game.DebugView.DebugView>();
                this.DebugView.SetApplication(this);
            }
            this.SceneManager.PreloadAnimations = true;

            // SecondaryGuiSystem is assigned only in CreateApplicationComponents, which must have
            // run before this point. The background is attached to the full screen, while the
            // label below goes inside the safe frame.
            this._secondaryScreenBackground = GuiElementFactory.CreatePropertyBound<Game.GUI.GuiSprite>("WiiUSecondaryScreen/Background",
                        this.SecondaryGuiSystem.Screen,
                        this.SecondaryGuiSystem);
            this._secondaryScreenBackground.UpdatePropertiesOnChange = true;
            this._label = GuiElementFactory.CreatePropertyBound<Game.GUI.Label>("WiiUSecondaryScreen/Message",
                        this.SecondaryGuiSystem.SafeFrame,
                        this.SecondaryGuiSystem);
            // The label gets a chunk provider built from itself before updating on change is
            // switched on.
            this._label.ChunkProvider = GuiElementFactory.CreateChunkProviderForLabel(this._label);
            this._label.UpdatePropertiesOnChange = true;
        }

        protected override void CreateApplicationComponents()
        {
            base.CreateApplicationComponents();
            // The storage manager, secondary GUI system and screen handler are kept in properties,
            // so other code, such as AppPostInit, can reach them directly.
            this.Storage = this.CreateComponent<WiiUStorageManager>();
            this.SecondaryGuiSystem = this.CreateComponent<SecondaryGuiSystem>();
            this.ScreenHandler = this.CreateComponent<WiiUScreenHandler>();
            this.VideoPlayer = this.CreateComponent<GalsaNia.UnityPlugins.Game.Media.IosVideoPlayer>();
        }

        /// <summary>
        /// The requested type is matched exactly with typeof equality, so a request for a subclass
        /// of a listed type gets no substitute and falls through to the base. Each substitute is
        /// returned through an as cast, which gives null if it is not assignable to the requested
        /// type.
        /// </summary>
        protected override ComponentType InstantiateComponent<ComponentType>()
        {
            if (typeof(ComponentType) == typeof(Config))
            {
                return new WiiUConfig(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(SavegameManager))
            {
                return new WiiUSavegameManager(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(GalsaNia.UnityPlugins.Game.View.StartScreenView))
            {
                return new GalsaNia.UnityPlugins.Game.View.WiiU.WiiUStartScreenView(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(GalsaNia.UnityPlugins.Game.View.BusyView))
            {
                return new ConsolesBusyView(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(GalsaNia.UnityPlugins.Game.ApplicationComponents.ResourceManager))
            {
                return new WiiUResourceManager(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(InputManager))
            {
                return new WiiUInputManager(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(BookMenuViewManager))
            {
                // The boolean argument is passed as false for the Wii U book menu.
                return new ConsolesBookMenuViewManager(this, false) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(WiiUScreenHandler))
            {
                return new WiiUScreenHandler(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(SecondaryGuiSystem))
            {
                return new SecondaryGuiSystem(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(GalsaNia.UnityPlugins.Game.ApplicationComponents.SoundManager))
            {
                return new WiiUSoundManager(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(QualityManager))
            {
                // Quality settings on this platform use the PS3 quality manager.
                return new Ps3QualityManager(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof(MouseCursor))
            {
                return new WiiUMouseCursor(this) as ComponentType;
            }
            else if (typeof(ComponentType) == typeof (FilterManager))
            {
                return new ConsolesFilterManager(this) as ComponentType;
            }
            else
            {
                // Any type not listed above is built by the base application.
                return base.InstantiateComponent<ComponentType>();
            }
        }

        public override DebugLevel GetDebugLevel()
        {
            return DebugLevel.None;
        }

        public override void Shutdown()
        {
            // Shutdown only asks Unity to quit and releases nothing else here.
            UnityEngine.Application.Quit();
        }

        public override string GetDataPath()
        {
            if (UnityEngine.Application.isEditor)
            {
                // In the editor the path climbs three levels above Unity's data folder, so
                // /a/b/c/Assets resolves to /a. Builds read from the streaming assets folder
                // instead.
                return PathUtil.CombinePath(UnityEngine.Application.dataPath, "..", "..", "..");
            }
            return UnityEngine.Application.streamingAssetsPath;
        }
    }
}
