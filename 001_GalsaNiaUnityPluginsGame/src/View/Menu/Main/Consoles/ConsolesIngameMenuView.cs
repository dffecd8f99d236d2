/*
 * Adapts the in-game book menu for consoles. Saving writes the autosave and returns straight to
 * play. Loading first asks for confirmation, then loads the first listed savegame. One
 * confirmation notification is built on the first load click and reused, so the OK, Cancel and
 * CloseAllNotifications paths all remove that same instance from the application's notification
 * list.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Notification;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.View.Menu.Main.Consoles
{
    internal class ConsolesIngameMenuView : IngameMenuView
    {
        private INotificationData _confirmNotification = null;

        protected override string Name
        {
            get { return "IngameMenuView"; }
        }

        public ConsolesIngameMenuView(GuiElementFactory guiElementFactory, BookMenuViewManager owner)
            :
            base(guiElementFactory, owner)
        {

        }

        protected override void OnSaveClickedHandler(object sender, EventArgs args)
        {
            // Save is always the autosave; the state then switches back to Ingame, so the menu
            // does not stay open after saving.
            Owner.Application.SavegameManager.Autosave();
            Owner.Application.SetApplicationState(ApplicationState.Ingame);
        }

        protected override void OnLoadGameClickedHandler(object sender, EventArgs args)
        {
            if (Owner.Application.SavegameManager.HasSavegames())
            {
                // Built only once; every later load click adds this same instance again.
                if (_confirmNotification == null)
                {
                    _confirmNotification = NotificationFactory.Create("notification_unsaved_gameplay_load", "notification_ok", "notification_cancel", OnOkClickedHandler, OnCancelClickedHandler, NotificationFactory.BaseNotificatonData.Priority.Info);
                }

                Owner.Application.Notifications.AddNotification(_confirmNotification);
            }
        }

        private void OnOkClickedHandler(Object sender, EventArgs args)
        {
            Owner.Application.Notifications.RemoveNotification(_confirmNotification);
            
            // Loads the first entry of GetSavegames, which MainMenuView's continue button also
            // treats as the autosave; no completion callback is passed.
            Owner.Application.SavegameManager.Load(Owner.Application.SavegameManager.GetSavegames().First(), null);
        }

        private void OnCancelClickedHandler(Object sender, EventArgs args)
        {
            Owner.Application.Notifications.RemoveNotification(_confirmNotification);
        }

        internal override void CloseAllNotifications()
        {
            base.CloseAllNotifications();

            if (_confirmNotification != null)
            {
                Owner.Application.Notifications.RemoveNotification(_confirmNotification);
            }
        }
    }
}
