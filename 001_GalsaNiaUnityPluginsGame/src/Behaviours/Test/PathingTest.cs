/*
 * Interactive test for walking paths on the NavMesh. A left click raycasts from the main camera
 * onto the two picking layers, stores the hit as Target and calculates a path from the object's
 * position to it. On later frames without a click, the point under the mouse becomes Focus and is
 * snapped onto that path. SnapToPath does the projection and also serves MoveToPosition and
 * DistanceToGoal. OnDrawGizmos draws the path and the markers, and PageUp/PageDown play the two
 * clips on the AvatarController of the same object.
 */
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Test
{
    internal class PathingTest : MonoBehaviour
    {
        public Vector3 Target;
        public Vector3 Focus;
        public Vector3 Snapped;
        /// <summary>
        /// Distance in front of the object, along its forward axis, of the point that
        /// MoveToPosition snaps to the path.
        /// </summary>
        float _aheadDistance = 0.5f;
        /// <summary>
        /// Fetched in Update; Unity runs LateUpdate after Update in each frame, so LateUpdate sees
        /// the result.
        /// </summary>
        private AvatarController AvatarCtrl;

        /// <summary>
        /// Null until the first successful click; every click replaces it with a fresh path.
        /// </summary>
        NavMeshPath path;
        
        public AnimationClip SpecialAnim1;
        public AnimationClip SpecialAnim2;

        void LateUpdate()
        {
            if (Input.GetKeyUp(KeyCode.PageUp))
            {
                AvatarCtrl.PlayAnimation(SpecialAnim1);
            }
            else if (Input.GetKeyUp(KeyCode.PageDown))
            {
                AvatarCtrl.PlayAnimation(SpecialAnim2);
            }
            
        }

        void Update()
        {
            if (AvatarCtrl == null)
            {
                AvatarCtrl = gameObject.GetComponent<AvatarController>();
            }
            if (Input.GetMouseButtonDown(0))
            {
                if (PickPosition(ref Target))
                {
                    Debug.Log("Clicked on " + Target);
                    path = new NavMeshPath();
                    // Area mask -1 allows all NavMesh areas; OnDrawGizmos draws the result only
                    // when its status is complete.
                    NavMesh.CalculatePath(gameObject.transform.position, Target, -1, path);
                }
            }
            else if (path != null)
            {
                // calculate focus
                if (PickPosition(ref Focus))
                {
                    SnapToPath(Focus, path.corners, ref Snapped);
                }
            }
        
        }

        void OnDrawGizmos()
        {

            // A line needs two corners, so paths with zero or one corner draw nothing.
            if (path != null && path.status == NavMeshPathStatus.PathComplete && path.corners.Length > 1)
            {
                for (int i = 1; i < path.corners.Length; i++)
                {
                    Gizmos.DrawLine(path.corners[i - 1], path.corners[i]);
                }
            }

            Gizmos.DrawWireSphere(Target, 0.1f);

            Gizmos.DrawWireSphere(Focus, 0.1f);

            Gizmos.DrawWireSphere(Snapped, 0.1f);

            Gizmos.DrawWireSphere(MoveToPosition, 0.1f);
        }

        public bool PickPosition(ref Vector3 target)
        {
            // Bit mask that combines both picking layers; the ray below is limited to 100 units.
            int mask = (1 << LayerMask.NameToLayer("Asset Picking")) 
                     | (1 << LayerMask.NameToLayer("Movement Picking"));

            Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (Physics.Raycast(r, out hit, 100f, mask))
            {
                target = hit.point;
                return true;
            }
            else
            {
                return false;
            }
        }

        public Vector3 AheadPosition
        {
            get
            {
                // For example, an object at (0,0,0) facing +z gives (0,0,0.5).
                return gameObject.transform.position + gameObject.transform.forward * _aheadDistance;
            }
        }

        public Vector3 MoveToPosition
        {
            get
            {
                int index = 0;
                Vector3 moveTo = gameObject.transform.position;
                // Without a path, the object's own position is returned unchanged.
                if (null != path)
                {
                    SnapToPath(AheadPosition, path.corners, ref moveTo, ref index);
                }
                return moveTo;
            }
        }

        float DistanceToGoal()
        {
            Vector3 pos = Focus;
            // snap to path
            Vector3 snapped = new Vector3();
            int nextIndex = -1;
            if (SnapToPath(pos, path.corners, ref snapped, ref nextIndex))
            {
                // add first segment
                float result = (snapped - pos).magnitude;
                // Adds the distance from the snapped point to each remaining corner in turn. For
                // example, a point snapped at (1,0,0) with remaining corners (4,0,0) and (4,0,3)
                // adds 3 + 3 to the first segment from Focus. When the end corner was chosen,
                // nextIndex equals the length and no corner is added.
                for (int i = nextIndex; i < path.corners.Length; i++)
                {
                    result += (path.corners[i] - snapped).magnitude;
                    snapped = path.corners[i];
                }
                return result;
            }

            // Reached only with an empty corner list.
            return 0f;
        }

        bool SnapToPath(Vector3 pos, Vector3[] path, ref Vector3 result)
        {
            // Wrapper for callers that do not need the index of the next corner.
            int nextIndex = 0;
            return SnapToPath(pos, path, ref result, ref nextIndex);
        }

        /// <returns>True - when result could be calculated, false otherwise</returns>
        public bool SnapToPath(Vector3 pos, Vector3[] path, ref Vector3 result, ref int nextIndex)
        {
            // avoid indexing a empty path
            if (path.Length <= 0)
            {
                return false;
            }
            
            // if path consists just of one point we're done
            if (path.Length == 1)
            {
                result = path[0];
                nextIndex = 0;
                return true;
            }

            // Seeds the search with the first corner and nextIndex 1, meaning the corners from
            // index 1 onward still lie ahead.
            float minimalDistance = (path[0] - pos).magnitude;
            nextIndex = 1;
            result = path[0];

            // check if the non direct path to the goal may be shorter
            float distToGoal = (path.Last() - pos).magnitude;
            if (distToGoal < minimalDistance)
            {
                result = path.Last();
                // One past the last index, so no corners remain after the snapped point.
                nextIndex = path.Length;
                minimalDistance = distToGoal;
            }
            
            // determine for each segment of the path the nearest point to pos
            int s0 = 0;
            for (int s1 = 1; s1 < path.Length; s1++)
            {
                Vector3 dir = path[s1] - path[s0];
                Vector3 vec = pos - path[s0];
                // Projects pos onto the segment and clamps the result to the segment's length. For
                // example, segment (0,0,0)-(4,0,0) with pos (1,2,0) gives d = 1, point (1,0,0) and
                // distance 2. Pos (6,1,0) clamps d to 4 and yields the end corner. A zero-length
                // segment gives d = 0 and its start corner.
                float d = Mathf.Clamp(Vector3.Dot(vec, dir.normalized), 0.0f, dir.magnitude); //get distance from segment
                Vector3 pointAtSegment = path[s0] + dir.normalized * d;
                float distance = (pointAtSegment - pos).magnitude;
                // The strict comparison keeps the earlier candidate on ties, so a segment that
                // only reaches the chosen corner does not replace it.
                if (distance < minimalDistance)
                {
                    nextIndex = s1;
                    result = pointAtSegment;
                    minimalDistance = distance;
                }
                s0++;
            }

            return true;
        }
    }
}
