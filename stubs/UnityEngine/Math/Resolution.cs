// Stand-in for the Unity engine: Resolution, a screen mode (width, height, refresh rate).
namespace UnityEngine
{
    /// <summary>
    /// A plain value of width, height and refresh rate, compared field by field in Equals.
    /// </summary>
    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int refreshRate
        {
            get { return m_RefreshRate; }
            set { m_RefreshRate = value; }
        }

        public override bool Equals(object other)
        {
            if (!(other is Resolution))
            {
                return false;
            }
            Resolution r = (Resolution)other;
            return m_Width == r.m_Width && m_Height == r.m_Height && m_RefreshRate == r.m_RefreshRate;
        }

        public override int GetHashCode()
        {
            return m_Width ^ (m_Height << 12) ^ (m_RefreshRate << 24);
        }

        public override string ToString()
        {
            return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz";
        }
    }
}
