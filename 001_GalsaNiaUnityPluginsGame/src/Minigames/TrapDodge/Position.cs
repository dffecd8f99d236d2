namespace GalsaNia.UnityPlugins.Game.Minigames.TrapDodge
{
	/// <summary>
	/// A place on the board: a field's column and row, or a position in board pixels.
	/// </summary>
	public class Position
	{
		public int X;
		public int Y;

		public Position(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
