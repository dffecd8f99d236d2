using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Savegame
{
/// <summary>
/// Carries the result of a save to event handlers; it is read-only after construction.
/// </summary>
public class SavegameSaveOperationEventArgs : EventArgs
{
    public SaveOperationResult Result { get; private set; }

    public SavegameSaveOperationEventArgs(SaveOperationResult result)
    {
        Result = result;
    }
}
}
