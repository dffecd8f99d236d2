using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Tests.Support;
using GalsaNia.UnityPlugins.Game.GUI;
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

        [Fact]
        public void TheInventoryButtonOpensTheBagAndAnItemGoesIntoTheHand()
        {
            var context = _game.Application.GameContext;
            var view = _game.Application.InGameViewManager.InventoryView;
            ItemAsset door = (ItemAsset)PoolManager.Instance.GetAssetById("item_door");
            context.Inventory.Add(door);

            _game.Press(UnityEngine.KeyCode.Joystick2Button3);
            Assert.True(view.IsActive);
            var slots = GuiSteps.Field<System.Collections.IDictionary>(view, "_slots");
            var slot = (ItemAssetButton)slots["item_door"];
            Assert.Same(door, slot.ItemAsset);

            GuiSteps.WaitIdle(_game);
            _game.Application.GuiSystem.PickDrawable(slot);
            _game.Press(GuiSteps.Accept);
            Assert.Same(door, context.HandItem);

            context.Inventory.Remove(door);
            GuiSteps.ToMainMenu(_game);
        }
    }
}
