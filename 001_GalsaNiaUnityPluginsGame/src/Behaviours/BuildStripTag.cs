using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    using GalsaNia.UnityPlugins.Game.SceneObjects;

    /// <summary>
    /// BuildStripTag behaviour set's flags to control build stripping during post processing.  Supported flags are: windows, osx, linux, ps3, xbox360, wiiu, ios, android
    /// </summary>
    public class BuildStripTag : MonoBehaviour
    {
       
        /// <summary>
        /// Each flag only records intent; the stripping itself happens in build post-processing
        /// that reads these fields.
        /// </summary>
        public bool windows = false;

        public bool osx = false;

        public bool linux = false;

        public bool ps3 = false;

        public bool xbox360 = false;

        public bool wiiu = false;

        public bool ios = false;

        public bool android = false;

    }

}
