/*
 * Carries what a chapter load produces to the code that uses it: the chapter and global asset
 * loaders, data binding, exported functions, default game and quest state, pools and the animation
 * and visual-state preload tables.
 */
using System.Collections.Generic;
using System.Xml;

using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;

using GalsaNia.StateChart.Engine;

using GalsaNia.UnityPlugins.Game.Sequence;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class ChapterLoaderResult
    {
        /// <summary>
        /// ChapterName is fixed here; every other property keeps its default (null) until whoever
        /// performs the load fills it in.
        /// </summary>
        public ChapterLoaderResult(string chapterName) {
            ChapterName = chapterName;
        }
        
        public UnityFileAssetLoader ChapterLoader { get; set; }
        public UnityFileAssetLoader GlobalLoader { get; set; }
        public string ChapterName { get; private set; }
        public IDataBinding DataBinding { get; set; }
        public ExportedFunctions ExportedFunctions { get; set; }
        public GameState DefaultGameState { get; set; }
        public XmlDocument DefaultQuestState { get; set; }
        public PoolManager Pools { get; set; }
        public Dictionary<string, HashSet<string>> PreloadAnimations { get; set; } // charActionId => animation
        public Dictionary<string, HashSet<string>> PreloadVisualStates { get; set; } // charActionId => visualState
    }
}
