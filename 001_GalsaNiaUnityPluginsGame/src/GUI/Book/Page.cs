/*
 * Occupies exactly its parent's screen rectangle and adds no behaviour of its own.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Book
{
    public class Page : AbstractGuiElement
    {
        public Page(string name)
            : base(name) { }

        public override UnityEngine.Rect ScreenRect
        {
            get { return Parent.ScreenRect; }
        }


    }
}
