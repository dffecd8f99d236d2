/*
 * In each LateUpdate, moves this object's height onto the nearest navmesh point within 100 units,
 * searching all areas (mask -1) and keeping x and z; nothing changes if no point is found.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Test
{
    public class NavMeshClip : MonoBehaviour
    {
        void LateUpdate()
        {
            NavMeshHit hit;

            if (NavMesh.SamplePosition(transform.position, out hit, 100.0f, -1))
            {
                transform.position = new Vector3(transform.position.x, hit.position.y, transform.position.z);
            }
        }
    }
}
