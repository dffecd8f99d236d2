using GalsaNia.Game.Core.Assets;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// Eine Sicht (view) abstrahiert ein Menu o.ä. bzw. gewisse Teile der Senz.
    /// Es soll mehrere Sichten in einem Level geben können, welche die Steuerung auch Sichtpunkt
    /// nimmt (sichtbare GUI) oder wenn in einem Spiel verschiedene Sichten genutzt werden. z.B. 
    /// in einem GAL.
    /// </summary>
    public abstract class AbstractView
    {
        /// <summary>
        /// Init builds the view's elements; Show and Hide only toggle it.
        /// </summary>
        public abstract void Init();
        public abstract void Show();
        public abstract void Hide();

        protected GuiElementFactory GuiElementFactory {
            get;
            private set;
        }

        public AbstractView(GuiElementFactory guiElementFactory)
        {
            GuiElementFactory = guiElementFactory;
        }
        
        /// <summary>
        /// Texts and resources all come through the factory's application resource manager, so the
        /// factory must carry an application.
        /// </summary>
        protected string Localize(string key)
        {
            return GuiElementFactory.Application.ResourceManager.GetLocalizedString(key);
        }
        protected string Localize(GalsaNia.Game.Core.Assets.TextAsset asset)
        {
            return GuiElementFactory.Application.ResourceManager.GetLocalizedString(asset);
        }
        protected T LoadResource<T>(string id) where T :Object
        {
            return GuiElementFactory.Application.ResourceManager.GetResource<T>(id);
        }

        /// <summary>
        /// The default name is the runtime type name, which subclasses use as the prefix for
        /// element paths.
        /// </summary>
        protected virtual string Name
        {
            get{return GetType().Name;}
        }

        public virtual void Update(float deltaTime)
        {
        }

        public virtual void OnConfigChanged(Config.ConfigData oldConfig, Config.ConfigData newConfig)
        {
        }

        /// <summary>
        /// Called when the game context or the control changes; the old and new values are both
        /// passed so subclasses can detach from the old ones.
        /// </summary>
        public virtual void OnGameContextChanged(GalsaNia.Game.Core.Game.GameContext oldContext, GalsaNia.Game.Core.Game.GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
        {
        }
        public virtual void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
        {
        }
    }
}
