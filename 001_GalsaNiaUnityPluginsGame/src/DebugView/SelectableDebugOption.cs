/*
 * A menu entry that runs its action both when its button is clicked and when the collection
 * activates it from the controller. While selected it is tinted yellow instead of green.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
    public class SelectableDebugOption : DebugOption {
        protected System.Action _action;

        public SelectableDebugOption(string text, System.Action action) : base(text) {
            _action = action;
        }

        public override void Print(bool selected) {
            if (selected) {
                SetBackgroundColor(Color.yellow);
            }
            if (GUILayout.Button(_text)) {
                _action();
            }
            if (selected) {
                RestoreBackgroundColor();
            }
        }

        public override void Activate() {
            _action();
        }
    }
}
