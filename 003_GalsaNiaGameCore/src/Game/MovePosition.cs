namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// A point in the scene to move to.
    /// </summary>
    public class MovePosition
    {
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Z { get; private set; }

        public MovePosition(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
