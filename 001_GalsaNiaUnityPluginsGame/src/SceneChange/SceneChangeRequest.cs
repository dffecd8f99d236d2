/*
 * Settings for one scene transition. SceneChangeFactory fills these in; FromSceneId is the one
 * property that none of its builders set.
 */
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.SceneChange
{
    public class SceneChangeRequest
    {
        public bool RestorePlacementOfAvatar { get; set; }
        public string FromSceneId { get; set; }
        public string TargetSceneId { get; set; }
        public string TargetShot { get; set; }
        public float ExitFadeTime { get; set; }
        public float EnterFadeTime { get; set; }
        public bool SpawnAvatar { get; set; }
        public bool UseCurtain { get; set; }
        public ISpawnPoint SpawnPoint { get; set; }
    }
}
