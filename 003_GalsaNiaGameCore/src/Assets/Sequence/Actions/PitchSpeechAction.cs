namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    /// <summary>
    /// Sets the pitch of a character's speech.
    /// </summary>
    public class PitchSpeechAction : SeqAction
    {
        public string SceneObjectId { get; set; }
        public float TargetValue { get; set; }

        public PitchSpeechAction()
        {
            TargetValue = 1f;
        }
    }
}
