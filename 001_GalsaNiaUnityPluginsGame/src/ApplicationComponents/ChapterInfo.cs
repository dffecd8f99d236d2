using System.Xml;
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    /// <summary>
    /// Holds basic information about a Chapter used to display
    /// available chapters on Menu screens.
    /// </summary>
    public class ChapterInfo
    {
        #region properties

        /// <summary>
        /// Name of the Chapter. Serves as unqiue identifier.
        /// </summary>
        public string ChapterName
        {
            get;
            private set;
        }

        /// <summary>
        /// Scene to start in if scene is started.
        /// </summary>
        public string StartScene
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Parse information from xml chapter node.
        /// </summary>
        /// <param name="node"></param>
        public void FromXml(XmlElement node)
        {
            // GetAttribute returns an empty string for a missing attribute.
            ChapterName = node.GetAttribute("id");
            StartScene = node.GetAttribute("startscene");
        }
    }
}
