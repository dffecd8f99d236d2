/*
 * Book page base class whose left page gets a Back button that calls Owner.Back when clicked.
 * Subclasses still build the right page. A subclass that overrides InitPageLeft replaces this
 * button setup.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;

namespace GalsaNia.UnityPlugins.Game.View
{
    public abstract class AbstractSubBookView : AbstractBookView
    {
        private LabelButton _back;

        public AbstractSubBookView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            : base(guiElementFactory, owner)
        {
        }

        protected override void InitPageLeft(Page page)
        {
            _back = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/Back", page);
            _back.Colors = Owner.Book.Settings.TextColors;
            _back.OnClicked += OnBackClickedHandler;
        }
        void OnBackClickedHandler(object sender, EventArgs args)
        {
            Owner.Back();
        }
    }
}
