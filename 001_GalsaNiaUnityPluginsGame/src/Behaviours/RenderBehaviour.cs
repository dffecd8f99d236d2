/*
 * Base type for behaviours that are told which quality level to render at through a write-only
 * property.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public abstract class RenderBehaviour:MonoBehaviour
    {
        public abstract GalsaNia.UnityPlugins.Game.ApplicationComponents.QualityManager.QualityLevel Quality { set; }
    }
}
