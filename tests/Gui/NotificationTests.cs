/*
 * A two-option notification is shown on the main menu and its second option is chosen by picking
 * and accept. Each option's callback records its name and removes the notice itself. The test
 * expects that removal to close the view and clear the view's option map.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Notification;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class NotificationTests
    {
        private readonly GameRun _game;

        public NotificationTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToMainMenu(_game);
        }

        [Fact]
        public void TheSecondOptionChosenByInputRunsItsCallbackAndClosesTheNotice()
        {
            var chosen = new List<string>();
            // The variable is declared before the Create call so the lambdas can capture it and
            // remove the very notice they belong to.
            INotificationData notice = null;
            notice = NotificationFactory.Create("message_override_autosave", "message_override_continue", "message_override_cancel",
                (s, e) => { chosen.Add("continue"); _game.Application.Notifications.RemoveNotification(notice); },
                (s, e) => { chosen.Add("cancel"); _game.Application.Notifications.RemoveNotification(notice); });
            _game.Application.Notifications.AddNotification(notice);

            var view = _game.Application.NotificationView;
            Assert.True(view.IsActive());
            var options = GuiSteps.Field<Dictionary<LabelButton, NotificationOption>>(view, "_options");
            // Option order follows the order of Create's arguments.
            Assert.Equal(new[] { "message_override_continue", "message_override_cancel" }, options.Values.Select(o => o.LocaKey));
            GuiSteps.WaitIdle(_game);
            // The second button is picked directly, so accept applies to it without stick moves.
            _game.Application.GuiSystem.PickDrawable(options.Keys.ElementAt(1));
            _game.Press(GuiSteps.Accept);

            // Only the cancel callback ran, and only once.
            Assert.Equal(new[] { "cancel" }, chosen);
            Assert.False(view.IsActive());
            _game.StepUntil(() => !_game.Application.GuiSystem.IsBlocking(), 10);
            // The dictionary held from before closing is emptied in place once the view has
            // closed.
            Assert.Empty(options);
            GuiSteps.ToMainMenu(_game);
        }
    }
}
