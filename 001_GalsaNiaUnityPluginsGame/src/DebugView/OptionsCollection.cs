/*
 * A vertical list of debug entries, some plain headers and some selectable actions, with one index
 * marking the current entry. Update moves the index with controller 2's buttons 3 and 4, wrapping
 * at both ends, and button 2 activates the current entry. PrintContent draws every entry and tells
 * each one whether it is selected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView {
    public class OptionsCollection {
        private int _currentIndex;
        private List<DebugOption> _options;
        public OptionsCollection() {
            _currentIndex = 0;
            _options = new List<DebugOption>();
        }

        public void AddHeader(string text) {
            _options.Add(new DebugOption(text));
        }

        public void AddOption(string text, System.Action action) {
            _options.Add(new SelectableDebugOption(text, action));
        }

        public void Update() {
            if (Input.GetKeyDown(KeyCode.Joystick2Button3)) {
                // Wraps forward: with 3 options, index 2 goes to 0. The list needs at least one
                // option, because a count of zero would divide by zero.
                _currentIndex = (_currentIndex + 1) % _options.Count;
            }
            if (Input.GetKeyDown(KeyCode.Joystick2Button4)) {
                // Adding Count before taking the remainder keeps the result from going negative:
                // with 3 options, (0 + 3 - 1) % 3 gives 2.
                _currentIndex = (_currentIndex + _options.Count - 1)% _options.Count;
            }
            if (Input.GetKeyDown(KeyCode.Joystick2Button2)) {
                // Headers can be selected and activated too; their Activate does nothing.
                _options[_currentIndex].Activate();
            }
        }

        public void PrintContent() {
            GUILayout.BeginVertical();
            for (int i = 0; i < _options.Count; i++) {
                _options [i].Print (_currentIndex == i);
            }
            GUILayout.EndVertical();
        }

        internal void Clear() {
            _options.Clear();
            _currentIndex = 0;
        }
    }
}
