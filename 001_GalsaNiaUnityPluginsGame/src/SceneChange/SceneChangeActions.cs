/*
 * Tracks objects that block a scene change, keyed by owner. An owner is registered as pending once
 * and later marked done, and IsDone is true only when no registered owner is pending, which
 * includes the case where none were registered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneChange
{
    public class SceneChangeActions
    {
        private Dictionary<object, bool> blockingActions;

        public SceneChangeActions()
        {
            blockingActions = new Dictionary<object, bool>();
        }
        public bool IsDone()
        {
            if (blockingActions.Count == 0)
                return true;
            return blockingActions.Values.Contains(false) == false;
        }

        public void SetBlockingActionStart(object owner)
        {
            Debug.Log("[SceneChange] registered blocking action: " + owner.ToString());
            // Starting again for an owner that has already finished does not set it back to
            // pending.
            if (!blockingActions.ContainsKey(owner))
                blockingActions.Add(owner, false);
        }
        public void SetBlockingActionDone(object owner)
        {
            Debug.Log("[SceneChange] blocking action done: " + owner.ToString());
            // Done for an owner that never started is ignored.
            if (blockingActions.ContainsKey(owner))
                blockingActions[owner] = true;
        }
    }
}
