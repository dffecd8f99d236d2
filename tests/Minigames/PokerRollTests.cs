/*
 * Scores fixed dice through PokerRoll.FakeRoll and GetResult. The result is a flag set holding
 * every call the dice meet, not only the best one.
 */
using GalsaNia.UnityPlugins.Game.Minigames.Poker;
using Xunit;

namespace GalsaNia.Tests.Minigames
{
    public class PokerRollTests
    {
        private static PokerRollResult Score(params int[] dice)
        {
            PokerRoll roll = new PokerRoll();
            roll.FakeRoll(dice);
            return roll.GetResult();
        }

        [Fact]
        public void AGroupMeetsEveryCallUpToItsSizeFromDistinctFaces()
        {
            PokerRollResult four = Score(1, 1, 1, 1, 2);
            // Four ones also meet Pair and ThreeOfAKind. The exact set leaves out TwoPair and
            // FullHouse, since the lone 2 has no partner.
            Assert.Equal(PokerRollResult.Pair | PokerRollResult.ThreeOfAKind | PokerRollResult.FourOfAKind, four);

            PokerRollResult fullHouse = Score(1, 1, 1, 2, 2);
            Assert.True(fullHouse.HasFlag(PokerRollResult.TwoPair | PokerRollResult.FullHouse));

            Assert.Equal(PokerRollResult.Pair, Score(1, 1, 2, 3, 4));
            Assert.Equal(PokerRollResult.Street, Score(1, 2, 3, 4, 5));
        }

        [Fact]
        public void SixesAreJokersThatFillAnyGroup()
        {
            // The 6 stands in for the missing 5 to make the Street, and it also pairs with one of
            // the faces for Pair.
            Assert.Equal(PokerRollResult.Pair | PokerRollResult.Street, Score(1, 2, 3, 4, 6));
            Assert.True(Score(6, 6, 6, 6, 6).HasFlag(PokerRollResult.FiveOfAKind));
            Assert.True(Score(1, 1, 1, 6, 6).HasFlag(PokerRollResult.FullHouse));
            Assert.True(Score(1, 1, 1, 2, 6).HasFlag(PokerRollResult.FullHouse));
        }
    }
}
