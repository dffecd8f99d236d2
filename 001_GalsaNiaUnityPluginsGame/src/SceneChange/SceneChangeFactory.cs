/*
 * Preset builders for SceneChangeRequest, one per kind of transition. They differ in fade times,
 * curtain use, whether and where the avatar spawns, and whether the avatar's earlier placement is
 * restored.
 */
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.SceneChange
{
    public class SceneChangeFactory
    {
        /// <summary>
        /// Standard change: half-second fades out and in with the curtain, and the avatar spawns
        /// without a spawn point and without restoring its placement.
        /// </summary>
        public static SceneChangeRequest BuildDefaultSceneChange(string sceneId, string targetShot = "default")
        {
            return new SceneChangeRequest()
            {
                TargetSceneId = sceneId,
                TargetShot = targetShot,
                ExitFadeTime = 0.5f,
                EnterFadeTime = 0.5f,
                SpawnAvatar = true,
                UseCurtain = true,
                RestorePlacementOfAvatar = false,
            };
        }
        /// <summary>
        /// Identical to the default change except that the avatar's earlier placement is restored.
        /// </summary>
        public static SceneChangeRequest BuildAvatarChangeSceneChange(string sceneId, string targetShot = "default")
        {
            return new SceneChangeRequest()
            {
                TargetSceneId = sceneId,
                TargetShot = targetShot,
                ExitFadeTime = 0.5f,
                EnterFadeTime = 0.5f,
                SpawnAvatar = true,
                UseCurtain = true,
                RestorePlacementOfAvatar = true,
            };
        }
        /// <summary>
        /// No exit fade, a two-second fade-in and no curtain. The avatar spawns only when a spawn
        /// point is given, so passing null leaves SpawnAvatar false.
        /// </summary>
        public static SceneChangeRequest BuildGameStartedSceneChange(string sceneId, string targetShot = "default", ISpawnPoint spawnPoint = null)
        {
            return new SceneChangeRequest()
            {
                TargetSceneId = sceneId,
                TargetShot = targetShot,
                ExitFadeTime = 0.0f,
                EnterFadeTime = 2.0f,
                UseCurtain = false,
                SpawnAvatar = spawnPoint != null,
                SpawnPoint = spawnPoint,
                RestorePlacementOfAvatar = false,
            };
        }
        /// <summary>
        /// Spawns the avatar at a ManualSpanPoint built from the position and rotation strings,
        /// with half-second curtain fades.
        /// </summary>
        public static SceneChangeRequest BuildSpawnSceneChange(string sceneId, string targetShot, string position, string rotation)
        {
            return new SceneChangeRequest()
            {
                TargetSceneId = sceneId,
                TargetShot = targetShot,
                ExitFadeTime = 0.5f,
                EnterFadeTime = 0.5f,
                UseCurtain = true,
                SpawnPoint = new ManualSpanPoint(position, rotation),
                SpawnAvatar = true,
                RestorePlacementOfAvatar = false,
            };
        }
        /// <summary>
        /// Half-second fade out, no fade in, no curtain and no avatar, always to the "default"
        /// shot.
        /// </summary>
        public static SceneChangeRequest BuildQuitGameChange(string targetScene)
        {
            return new SceneChangeRequest()
            {
                ExitFadeTime = 0.5f,
                EnterFadeTime = 0.0f,
                UseCurtain = false,
                SpawnAvatar = false,
                TargetSceneId = targetScene,
                TargetShot = "default",
                RestorePlacementOfAvatar = false,
            };
        }
        /// <summary>
        /// Immediate change: no fades, no curtain, no avatar and the "default" shot.
        /// </summary>
        public static SceneChangeRequest BuildBenchmarkSceneChange(string sceneId)
        {
            return new SceneChangeRequest()
            {
                TargetSceneId = sceneId,
                TargetShot = "default",
                ExitFadeTime = 0.0f,
                EnterFadeTime = 0.0f,
                UseCurtain = false,
                SpawnAvatar = false,
                RestorePlacementOfAvatar = false,
            };
        }
    }
}
