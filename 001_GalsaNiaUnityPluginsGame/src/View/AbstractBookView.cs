using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using GalsaNia.UnityPlugins.Game.View.Properties;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.View
{
    /// <summary>
    /// Eine Sicht (view) abstrahiert ein Menu o.ä. bzw. gewisse Teile der Senz.
    /// Es soll mehrere Sichten in einem Level geben können, welche die Steuerung auch Sichtpunkt
    /// nimmt (sichtbare GUI) oder wenn in einem Spiel verschiedene Sichten genutzt werden. z.B. 
    /// in einem GAL.
    /// </summary>
    public abstract class AbstractBookView : AbstractView
    {
        protected Label _title;

        private BookMenuViewManager _owner;
        private Page _left;
        private Page _right;

        protected abstract void InitPageLeft(Page page);
        protected abstract void InitPageRight(Page page);

        public AbstractBookView(GuiElementFactory guiElementFactory, BookMenuViewManager owner) : base(guiElementFactory)
        {
            _owner = owner;
        }

        public BookMenuViewManager Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public BookMenuView Book
        {
            get{return _owner.Book;}
        }

        public GlobalSpecialMenuBookSettings BookSettings
        {
            get
            {
                return _owner.Book.Settings;
            }
        }

        public Page PageLeft
        {
            get { return _left; }
        }
        public Page PageRight
        {
            get { return _right; }
        }

        /// <summary>
        /// Pages and the title must exist before the subclass hooks run, because they fill these
        /// pages.
        /// </summary>
        public override void Init()
        {
            // Page names follow "ViewName/Left" and "ViewName/Right"; bound elements are found by
            // these paths.
            _left = new Page(Name + "/Left");
            _right = new Page(Name + "/Right");
            // The title sits on the right page and is named after that page, e.g.
            // "ViewName/Right/Title".
            _title = GuiElementFactory.CreatePropertyBound<Label>(_right.Name + "/Title", _right);
            _title.Color = Owner.Book.Settings.LabelTextColor;
            // Giving the highlight the same color as the normal color keeps the title from
            // changing color on hover.
            _title.HighColor = Owner.Book.Settings.LabelTextColor;

            InitPageLeft(_left);
            InitPageRight(_right);
        }

        public override void Show()
        {
        }
        public override void Hide()
        {
        }


        internal virtual void CloseAllNotifications()
        {
        }
    } 
}
