/*
 * Empty MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides
{
    public class OverrideBehaviour : MonoBehaviour
    {
    }
}
