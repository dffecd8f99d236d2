/*
 * Debug page that shows the current chapter and scene and offers one option per scene asset in the
 * scene pool; choosing an option switches to that scene with a default scene change. The option
 * list is rebuilt on every scene change, Update passes each frame on to it, and PrintContent draws
 * the labels and then the options. When there is no application, game context or current scene,
 * only a warning label is drawn.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;
using SceneAsset = GalsaNia.Game.Core.Assets.Scene;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    internal class SceneDebugMode : DebugMode
    {
        public override string Name
        {
            get { return "Scene"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        #region constructors

        public SceneDebugMode(DebugView view) : base(view)
        {
            _options = new OptionsCollection();
        }

        #endregion

        #region from DebugMode

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);
            // Cleared first so options from the previous scene do not pile up; the header is added
            // again each time.
            _options.Clear();
            _options.AddHeader("Available Scenes:");
            // Without a registered ScenePool the list holds only the header.
            if (PoolManager.Instance.HasPool<ScenePool>())
            {
                foreach (var sceneAsset in PoolManager.Instance.GetPool<ScenePool>().GetAssets())
                {
                    // Copied into a local declared inside the loop so each lambda captures its own
                    // id.
                    var sceneId = ((SceneAsset)sceneAsset).Id;
                    _options.AddOption(sceneId, () => View.Application.SceneManager.ChangeScene(SceneChangeFactory.BuildDefaultSceneChange(sceneId, "default")));
                }
            }
        }

        public override void Update()
        {
            _options.Update();
        }

        public override void PrintContent()
        {
            if (View.Application != null && View.Application.GameContext != null && View.Application.GameContext.CurrentScene != null)
            {
                var chapterName = View.Application.GetCurrentChapterName();
                var sceneName = View.Application.GameContext.CurrentScene.Id;
                GUILayout.BeginVertical(GetBackgroundStyle());
                GUILayout.Label("Chapter:\n" + chapterName);
                GUILayout.Label("Scene:\n" + sceneName);
                GUILayout.Label(" ");
                GUILayout.EndVertical();
                _options.PrintContent();
            }
            else
            {
                GUILayout.Label("Logic not loaded!");
            }
        }

        #endregion

        #region private members

        private OptionsCollection _options;

        #endregion
    }
}
