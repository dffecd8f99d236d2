/*
 * Debug menu that lists every episode and its chapters once the application has finished
 * initializing, and starts the chosen chapter. Awake subscribes to the static init-complete event,
 * whose handler caches the application instance; until then OnGUI draws nothing.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Test {
    public class ChapterSelector : MonoBehaviour {
        private AbstractGameApplication application;
        private Vector2 _scroll = Vector2.zero;

        public void Awake() {
            AbstractGameApplication.AppInitComplete += OnInitializationComplete;
        }

        private void OnInitializationComplete() {
            this.application = AbstractGameApplication.Instance;
        }

        public void OnGUI() {
            if (this.application != null) {
                // Nested flexible spaces centre the scroll list on screen; each Begin call must be
                // matched by its End call in reverse order.
                GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));

                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.BeginVertical();

                this._scroll = GUILayout.BeginScrollView(this._scroll);
                foreach (EpisodeInfo episode in this.application.ChapterLoader.Episodes) {
                    GUILayout.Label(episode.Id);
                    foreach (ChapterInfo chapter in episode.Chapters) {
                        if (GUILayout.Button(chapter.ChapterName)) {
                            this.application.StartChapter(episode.Id, chapter.ChapterName, null, chapter.StartScene, null);
                            // The selector removes itself once a chapter has been started, so it
                            // is shown only until the first choice.
                            GameObject.Destroy(this.gameObject);
                        }
                    }
                }
                GUILayout.EndScrollView();

                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndVertical();

                GUILayout.EndArea();
            }
        }
    }
}
