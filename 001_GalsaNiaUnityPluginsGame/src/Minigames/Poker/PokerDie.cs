/*
 * Holds one die's value, which Roll draws from 1 to 6 (Unity's integer Random.Range excludes the
 * upper bound) and pushes to the attached visualization if one is set; ToString prints a 6 as "*".
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
    class PokerDie
    {
        public int Result { get; private set; }
        private PokerDieIdentifier _visualization;

        public PokerDie(int roll = 0)
        {
            Result = roll;
        }

        public void Roll()
        {
            Result = Random.Range(1, 7);
            if (_visualization != null)
            {
                _visualization.SetValue(Result);
            }
        }

        public override string ToString()
        {
            if (Result == 6) return "*";
            return Result.ToString();
        }

        internal void SetVisualization(PokerDieIdentifier identifier)
        {
            _visualization = identifier;
        }

        /// <summary>
        /// Unlike Roll, this changes Result without updating the visualization.
        /// </summary>
        internal void SetValue(int value)
        {
            Result = value;
        }
    }
}
