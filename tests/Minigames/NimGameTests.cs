/*
 * Exercises the NimGame model on its own, with no running game. One test plays one-stone moves
 * against PlayAiTurn until the rows are empty and expects the player to take the last stone. The
 * other checks that Take, CanTake and EndTurn keep a turn to a single row.
 */
using GalsaNia.UnityPlugins.Game.Minigames.PickingStones;
using Xunit;

namespace GalsaNia.Tests.Minigames
{
    public class NimGameTests
    {
        [Fact]
        public void TheAiLeavesTheLastStoneToThePlayer()
        {
            NimGame game = new NimGame();
            game.NewGame(4);
            Assert.Equal(new[] { 1, 3, 5, 7 }, game._rows);

            bool playerTookLast = false;
            while (!game.IsEmpty())
            {
                int row = game._rows.FindIndex(n => n > 0);
                Assert.True(game.Take(row, 1));
                Assert.True(game.EndTurn());
                // This is checked before the AI moves, so an empty board here means the player's
                // own take removed the last stone.
                if (game.IsEmpty())
                {
                    playerTookLast = true;
                    break;
                }
                game.PlayAiTurn();
            }
            Assert.True(playerTookLast);
        }

        [Fact]
        public void ATurnTakesFromOneRowOnly()
        {
            NimGame game = new NimGame();
            game.NewGame(4);

            Assert.False(game.EndTurn());
            Assert.False(game.Take(3, 8));
            Assert.True(game.Take(3, 2));
            Assert.False(game.CanTake(2, 1));
            Assert.True(game.Take(3, 1));
            Assert.True(game.EndTurn());
            // Row 3 starts at 7 and gives 2 then 1, leaving 4. Take(2, 1) was refused because the
            // turn had already taken from row 3.
            Assert.Equal(4, game.GetRow(3));
            Assert.Equal(1, game.TurnCount);
        }
    }
}
