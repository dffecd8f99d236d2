namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A text a character speaks, with the file of its recorded speech.
    /// </summary>
    public class SpokenTextAsset : TextAsset
    {
        public AssetReference Speaker { get; set; }
        public string SpeechFileId { get; set; }
    }
}
