/*
 * Declares the signature for handlers that receive the new quality level when it changes.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public delegate void QualityChangedEventHandler(object sender, QualityManager.QualityLevel e);
}
