namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A text of the chapter's content, shown as it is or through an override file.
    /// </summary>
    public class TextAsset : Asset
    {
        public string Content { get; set; }
    }
}
