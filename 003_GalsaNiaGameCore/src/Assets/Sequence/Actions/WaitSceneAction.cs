namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Waits until a scene (or, with "any", some scene) is loaded.
    /// </summary>
    public class WaitSceneAction : SeqAction
    {
        public string SceneId { get; set; }

        protected override bool CompletesItself
        {
            get { return true; }
        }
    }
}
