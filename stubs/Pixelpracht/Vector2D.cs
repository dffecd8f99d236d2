// Replacement of the Pixelpracht 2D geometry library (no registry serves it): the members the game calls.
namespace Pixelpracht.Geometry2D
{
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double Length
        {
            get { return System.Math.Sqrt(X * X + Y * Y); }
        }
    }
}
