using UnityEngine;
using GalsaNia.Game.Core;

namespace GalsaNia.UnityPlugins.Game.GameApplications
{
    /// <summary>
    /// Presentation demo version of a AbstractGameApplication.
    /// Allows the user to play one chapter and then shows 
    /// static info screen until the app is quit. 
    /// </summary>
    public abstract class PressDemoGameApplication : AbstractGameApplication
    {
        /// <summary>
        /// Main initialization of static systems.
        /// </summary>
        protected override void AppPostInit() { }

        protected override void PostStartChapterAsync(bool isLoad, string chapter)
        {
            if (!isLoad && ChapterLoader.LoadedEpisode.Chapters[0].ChapterName != chapter)
            {
                SetApplicationState(ApplicationState.Info);
            }
            else
            {
                SetApplicationState(ApplicationState.Ingame);
            }
        }

        /// <summary>
        /// After any completed chapter the demo returns to the info screen.
        /// </summary>
        protected override void PostChapterComplete()
        {
            SetApplicationState(ApplicationState.Info);
        }

        
    }
}
