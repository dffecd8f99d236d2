/*
 * Converts field grid coordinates to a position on the board.
 */
namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
	using UnityEngine;
    public interface ITrapDodgeBordContext
    {
        Position FieldToBoardPosition(int x, int y);
    }
}
