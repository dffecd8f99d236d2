// Replacement of the Pixelpracht drawing library (no registry serves it): the members the game calls.
namespace Pixelpracht.Drawing
{
    /// <summary>
    /// A colour with channels from 0 to 1.
    /// </summary>
    public struct Color
    {
        public double Red;
        public double Green;
        public double Blue;
        public double Alpha;
    }
}
