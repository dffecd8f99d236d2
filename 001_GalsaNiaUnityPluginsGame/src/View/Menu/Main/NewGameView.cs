/*
 * Shows one button per episode from the chapter loader on the right page and starts a new game
 * with that episode's id when one is clicked. Locked episodes stay disabled until the config
 * reports them unlocked. Show re-checks this on every visit and then gives controller focus to the
 * first episode.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Book;
using static GalsaNia.UnityPlugins.Game.GUI.Utilities;
using GalsaNia.UnityPlugins.Game.View.Properties;

using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.View.Menu.Main
{
    public class NewGameView : AbstractSubBookView
    {
        private GlobalSpecialMenuBookSettings _bookSettings;
        /// <summary>
        /// Buttons in the loader's order. Each button's LocaKey holds its episode id, which
        /// UpdateEpisodeAvailability uses to look the episode up again.
        /// </summary>
        private List<LabelButton> _episodes = new List<LabelButton>();
        
        public NewGameView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            : base(guiElementFactory, owner)
        {
        }

        public override void Init()
        {
            _bookSettings = Owner.Application.BookView.Settings;
            
            base.Init();
        }
        
        protected override void InitPageRight(Page page)
        {
            InitEpisodes(page);
        }

        private void InitEpisodes(Page page)
        {
            UpdateLabels(page);
        }

        private void UpdateLabels(Page page)
        {
            // The old buttons are destroyed and the list cleared first, so a rebuild leaves no
            // duplicates.
            foreach (LabelButton btn in _episodes)
            {
                GuiElementFactory.Destroy(btn, false);
            }
            _episodes.Clear();
            
            foreach (EpisodeInfo info in Owner.Application.ChapterLoader.Episodes)
            {
                LabelButton btn = GuiElementFactory.CreatePropertyBound<LabelButton>(page.Name + "/" + info.Id, page);
                btn.Colors = _bookSettings.TextColors;
                btn.LocaKey = info.Id;
                // Each button gets its own closure that captures its own id.
                btn.OnClicked += GetEpisodeOnClickHandler(info.Id);
                // A button is disabled only when the episode is marked locked and the config does
                // not list it as unlocked.
                if (info.Locked && !Owner.Application.Config.IsUnlocked(info.Id))
                {
                    btn.Disable();
                }
                _episodes.Add(btn);
            }
        }

        private EventHandler GetEpisodeOnClickHandler(string id)
        {
            return (sender, args) =>
                       {
                           Owner.Main.StartNewGame(id);
                       };
        }
        
        public override void Show()
        {
            UpdateEpisodeAvailability();

            if(Owner.Application.InputManager.IsController())
            {
                // Giving focus to the first button requires at least one episode to have been
                // created.
                Owner.Book.PickDrawable(_episodes[0]);
            }
        }

        private void UpdateEpisodeAvailability()
        {
            foreach (var episode in _episodes)
            {
                // This lookup relies on LocaKey having been set to info.Id in UpdateLabels.
                var info = Owner.Application.ChapterLoader.GetEpisodeInfo(episode.LocaKey);
                if (!info.Locked || Owner.Application.Config.IsUnlocked(info.Id))
                {
                    episode.Enable();

                }
                else
                {
                    episode.Disable();
                }
            }
        }
    }
}
