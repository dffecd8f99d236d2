/*
 * Inspector-serialized float range; GetRandomRange returns a value between min and max from
 * UnityEngine.Random.Range, with both ends inclusive.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util {
    [Serializable]
    public class MinMaxEnabled {
        public bool enabeld;
        public float min;
        public float max;

        public float GetRandomRange() {
            return UnityEngine.Random.Range(min, max);
        }
    }
}
