/*
 * A menu entry for the debug view that draws its text as a plain label and does nothing when
 * activated; subclasses override Print and Activate to add behaviour. While selected, the text is
 * tinted green. SetBackgroundColor saves GUI.contentColor, which is the text tint and not the
 * background, and RestoreBackgroundColor puts it back once and forgets it, so each Set must be
 * paired with a Restore in the same draw call.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
    public class DebugOption {
        protected string _text;
        private Color? previousColor = null;

        public DebugOption(string text) {
            _text = text;
        }

        public virtual void Print(bool selected) {
            if (selected) {
                SetBackgroundColor(Color.green);
            }
            GUILayout.Label(_text);
            if (selected) {
                RestoreBackgroundColor();
            }
        }

        public virtual void Activate() {
        }

        protected void SetBackgroundColor(Color color) {
            previousColor = UnityEngine.GUI.contentColor;
            UnityEngine.GUI.contentColor = color;
        }

        protected void RestoreBackgroundColor() {
            if (previousColor.HasValue) {
                UnityEngine.GUI.contentColor = previousColor.Value;
                previousColor = null;
            }
        }
    }
}
