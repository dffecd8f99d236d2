/*
 * Poker roll outcomes as power-of-two flags, which can be combined, with None as zero.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	[Flags]
	internal enum PokerRollResult
	{
		None = 0,

		Pair = 1,

		TwoPair = 2,

		ThreeOfAKind = 4,

		Street = 8,

		FullHouse = 16,

		FourOfAKind = 32,

		FiveOfAKind = 64
	}
}
