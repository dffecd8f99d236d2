using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
/// <summary>
/// Carries the result of a load to event handlers; it is read-only after construction.
/// </summary>
public class SavegameLoadOperationEventArgs : EventArgs
{
    public LoadOperationResult Result { get; private set; }

    public SavegameLoadOperationEventArgs(LoadOperationResult result)
    {
        Result = result;
    }
}
}
