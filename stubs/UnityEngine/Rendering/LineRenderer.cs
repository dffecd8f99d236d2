// Stand-in for the Unity engine: LineRenderer (keeps its points and widths, draws nothing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> _positions = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;

        /// <summary>Read-back: width at the start of the line.</summary>
        public float startWidth { get; private set; } = 1f;

        /// <summary>Read-back: width at the end of the line.</summary>
        public float endWidth { get; private set; } = 1f;

        /// <summary>Read-back: the count given to SetVertexCount.</summary>
        public int positionCount
        {
            get { return _positions.Count; }
        }

        public void SetVertexCount(int count)
        {
            if (count < 0)
            {
                count = 0;
            }
            while (_positions.Count > count)
            {
                _positions.RemoveAt(_positions.Count - 1);
            }
            while (_positions.Count < count)
            {
                _positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Count)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            _positions[index] = position;
        }

        /// <summary>Read-back of a point set with SetPosition.</summary>
        public Vector3 GetPosition(int index)
        {
            return _positions[index];
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }
}
