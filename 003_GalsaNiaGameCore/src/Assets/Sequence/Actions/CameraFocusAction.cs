namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Focuses the camera on a target with zoom and pan over Duration seconds.
    /// </summary>
    public class CameraFocusAction : SeqAction
    {
        public string Target { get; set; }
        public float Zoom { get; set; }
        public float Pan { get; set; }
    }
}
