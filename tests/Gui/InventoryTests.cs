using GalsaNia.Tests.Support;
using Xunit;

namespace GalsaNia.Tests.Gui
{
    [Collection("Game")]
    public class InventoryTests
    {
        private readonly GameRun _game;

        public InventoryTests(GameRun game)
        {
            _game = game;
            GuiSteps.ToIngame(_game);
        }

        /// <summary>
        /// The new game's key: the inventory button opens the bag with the key picked, accept puts it
        /// into the hand, and accept on the door the controller picking points at (the logic-less
        /// window stands in the scene too) hands the key to the door's logic, which starts a dialog.
        /// </summary>
        [Fact]
        public void AnItemTakenFromTheBagIsUsedOnTheDoorAndReachesItsLogic()
        {
            var context = _game.Application.GameContext;
            var view = _game.Application.InGameViewManager.InventoryView;
            int start = _game.Log.Length;

            _game.Press(UnityEngine.KeyCode.Joystick2Button3);
            Assert.True(view.IsActive);
            GuiSteps.WaitIdle(_game);
            _game.Press(GuiSteps.Accept);
            Assert.Equal("item_key", context.HandItem.Id);

            _game.StepUntil(() => context.MouseOverItem != null && context.MouseOverItem.Id == "item_door");
            GuiSteps.WaitIdle(_game);
            _game.Press(GuiSteps.Accept);
            Assert.Contains("sc_door: item.UsedBy item_key", _game.Log.Substring(start));
            // The door's logic answers with a dialog (StartDialog from Lua).
            Assert.True(context.DialogSystem.IsActive);
            GuiSteps.ToMainMenu(_game);
        }
    }
}
