/*
 * Supplies a boid with a target position, given its current position.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public interface IBoidOwner
    {
        Vector3 RequestTarget(Vector3 currentPos);
    }
}
