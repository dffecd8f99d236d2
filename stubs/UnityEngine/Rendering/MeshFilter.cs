// Stand-in for the Unity engine: MeshFilter (holds the mesh; mesh hands out an instance copy as in Unity).
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        private Mesh _instance;

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set { _sharedMesh = value; }
        }

        /// <summary>The first get copies the shared mesh (or makes an empty one) and uses the copy from then on.</summary>
        public Mesh mesh
        {
            get
            {
                if (_instance != null && _sharedMesh == _instance)
                {
                    return _instance;
                }
                Mesh copy = new Mesh();
                if (_sharedMesh != null)
                {
                    copy.CopyFrom(_sharedMesh);
                    copy.name = _sharedMesh.name + " Instance";
                }
                _instance = copy;
                _sharedMesh = copy;
                return copy;
            }
            set
            {
                _sharedMesh = value;
                _instance = value;
            }
        }
    }
}
