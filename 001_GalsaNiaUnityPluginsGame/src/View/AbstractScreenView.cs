using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Markup;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// Eine Sicht (view) abstrahiert ein Menu o.ä. bzw. gewisse Teile der Senz.
    /// Es soll mehrere Sichten in einem Level geben können, welche die Steuerung auch Sichtpunkt
    /// nimmt (sichtbare GUI) oder wenn in einem Spiel verschiedene Sichten genutzt werden. z.B. 
    /// in einem GAL.
    /// </summary>
    public abstract class AbstractScreenView : AbstractView
    {
        protected GuiSystem GuiSystem
        {
            get;
            private set;
        }

        public AbstractScreenView(GuiElementFactory guiElementFactory, GuiSystem guiSystem)
            : base(guiElementFactory)
        {
            GuiSystem = guiSystem;
        }
        protected GuiMarkupParser CreateMarkupParser(IGuiMarkupResourceProvider provider)
        {
            return new GuiMarkupParser(GuiElementFactory, GuiSystem, provider);
        }

        /// <summary>
        /// Actions are only allowed in game, with no blocking book menu open, no scene loading and
        /// the curtain not down.
        /// </summary>
        protected bool MayTriggerAction()
        {
            return !GuiElementFactory.Application.BookView.IsBlocking()
                 && GuiSystem.Application.ApplicationState == ApplicationState.Ingame
                 && !GuiSystem.Application.SceneManager.IsLoading
                 && !GuiSystem.Curtain.IsDown;
        }
    } 
}
