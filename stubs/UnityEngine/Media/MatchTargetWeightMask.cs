// Stand-in for the Unity engine: MatchTargetWeightMask, the per-axis weights of an Animator target match.

namespace UnityEngine
{
    public struct MatchTargetWeightMask
    {
        private Vector3 _positionXYZWeight;
        private float _rotationWeight;

        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
        {
            _positionXYZWeight = positionXYZWeight;
            _rotationWeight = rotationWeight;
        }

        public Vector3 positionXYZWeight
        {
            get { return _positionXYZWeight; }
            set { _positionXYZWeight = value; }
        }

        public float rotationWeight
        {
            get { return _rotationWeight; }
            set { _rotationWeight = value; }
        }
    }
}
