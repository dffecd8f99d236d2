using System.Security.Cryptography;
using UnityEngine;

using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.SceneChange;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    /// <summary>
    /// Stores meta data about single screenshots.
    /// </summary>
    public class ScreenshotMetadata
    {
        private QualityLevel _qualityLevel;
        /// <summary>
        /// Gets or sets the quality level.
        /// </summary>
        /// <value>The quality level.</value>
        public QualityLevel QualityLevel
        {
            get { return _qualityLevel; }
            set { _qualityLevel = value; }
        }

        private string _filePath;
        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        private string _fileName;
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private int _height;
        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        private int _width;
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Sampled from the debug view about three seconds after the quality change with vSync off;
        /// it stays 0 until that wait ends.
        /// </summary>
        private int _fps;
        /// <summary>
        /// Gets or sets the FPS.
        /// </summary>
        /// <value>The FPS.</value>
        public int FPS
        {
            get { return _fps; }
            set { _fps = value; }
        }

		/// <summary>
		/// Either a ShotIdentifier name, "default" or "No Shot Defined", depending on how the
		/// benchmark ran.
		/// </summary>
		private string _shotName;
		/// <summary>
		/// Gets or sets the shot name.
		/// </summary>
		/// <value>The name.</value>
		public string ShotName
		{
			get { return _shotName; }
			set { _shotName = value; }
		}

    }
}
