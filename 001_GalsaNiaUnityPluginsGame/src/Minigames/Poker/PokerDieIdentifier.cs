/*
 * Marks a clickable die in the scene and shows its value on a child TextMesh. Clicking toggles a
 * selection flag, shown as bold italic text, and setting a new value clears it.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker {
    internal class PokerDieIdentifier : MonoBehaviour {
        public int index;

        public bool Selected { get; private set; }

        public void SetValue(int value) {
            Selected = false;
            var label = GetComponentInChildren<TextMesh>();

            if (value == 6) {
                label.text = "*";
            } else {
                label.text = value.ToString();
            }
            label.fontStyle = FontStyle.Normal;
        }

        /// <summary>
        /// Unity calls this when the mouse is released over the object's collider.
        /// </summary>
        private void OnMouseUp() {
            Selected = !Selected;
            var label = GetComponentInChildren<TextMesh>();
            label.fontStyle = Selected ? FontStyle.BoldAndItalic : FontStyle.Normal;
        }
    }
}
