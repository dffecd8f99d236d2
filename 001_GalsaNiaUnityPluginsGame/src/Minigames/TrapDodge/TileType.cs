/*
 * Tile kinds on the trap board, including combined kinds for an object standing on another tile.
 */
namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
	public enum TileType
	{
		Default,

		SpikesDown,
		SpikesArmed,
		SpikesUp,

		Pit,
		FilledPit,

		Brittle,

		Block,

		Boulder,

		Exit,

		Treasure,

		BoulderOnFilledPit,

		Golem,
		GolemOnBrittle,
		GolemOnFilledPit
	}
}
