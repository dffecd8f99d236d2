using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
    /// <summary>
    /// A hand of five dice, with sixes counted as jokers when scoring.
    /// </summary>
    class PokerRoll
    {
        List<PokerDie> dies;

        public PokerRoll(int roll = 0)
        {
            dies = new List<PokerDie>();
            for (int i = 0; i < 5; i++)
            {
                dies.Add(new PokerDie(roll));
            }
        }

        public void SetVisualization(PokerDieIdentifier[] identifiers)
        {
            foreach(PokerDieIdentifier id in identifiers)
            {
                // Each identifier picks its die by index, which must be 0 to 4.
                dies[id.index].SetVisualization(id);
            }
        }

        public int GetRollAt(int index)
        {
            return dies[index].Result;
        }

        public void Roll()
        {
            dies.ForEach(d =>
                {
                    d.Roll();
                });
            
        }

        /// <summary>
        /// Sets only the first roll.Length dice; the rest keep their values.
        /// </summary>
        internal void FakeRoll(params int[] roll)
        {
            for (int i = 0; i < roll.Length; i++)
            {
                dies[i].SetValue(roll[i]);
            }
        }

        public void Reroll(int index)
        {
            dies[index].Roll();
        }

        /// <summary>
        /// Reroll all non jokers that are not the most used number
        /// </summary>
        public void RerollAi()
        {
            //get die number with most occurences
            int aiMaxDie = 0;
            // Starting at 1 means a face must appear at least twice to be kept; with all faces
            // single, aiMaxDie stays 0 and every non-joker is rerolled.
            int maxOccurences = 1;
            for (int i = 1; i <= 5; i++)
            {
                int sDice = GetNumDies(i, false);
                if (sDice > maxOccurences)
                {
                    maxOccurences = sDice;
                    aiMaxDie = i;
                }
            }

            foreach (PokerDie d in dies)
            {
                if (d.Result != aiMaxDie && d.Result != 6)
                {
                d.Roll();
                }
            }
        }

        public override string ToString()
        {
            string res = "";
            foreach (PokerDie d in dies)
            {
                res = res + d.ToString() + " ";
            }
            return res + "-> " + GetResult();
        }

        /// <summary>
        /// Returns flags for every hand the dice satisfy, so a full house also carries Pair,
        /// TwoPair and ThreeOfAKind.
        /// </summary>
        public PokerRollResult GetResult()
        {
            PokerRollResult result = PokerRollResult.None;
            //test roll for pair
            if (HasPairs(2))
            {
                result |= PokerRollResult.Pair;
            }//end pair check
            if (HasPairs(2,2))
            {
                result |= PokerRollResult.TwoPair;
            }
            if (HasPairs(3))
            {
                result |= PokerRollResult.ThreeOfAKind;
            }
            if (HasStreet())
            {
                result |= PokerRollResult.Street;
            }
            if (HasPairs(2,3))
            {
                result |= PokerRollResult.FullHouse;
            }
            if (HasPairs(4))
            {
                result |= PokerRollResult.FourOfAKind;
            }
            if (HasPairs(5))
            {
                result |= PokerRollResult.FiveOfAKind;
            }
            return result;
        }

        /// <summary>
        /// Check wether the roll has a number of pairs
        /// Is true for eg 2,2 if there are 2 number with 2 occurences
        /// </summary>
        private bool HasPairs(params int[] numbers)
        {
            // Jokers are counted apart and spent only where a needed group is short.
            int sJoker = GetNumDies(6,false);
            List<int> sDice = new List<int>();

            for (int i = 1; i <= 5; i++)
            {
                int sNumDice = GetNumDies(i,false);
                if (sNumDice > 0)
                {
                    sDice.Add(sNumDice);
                }
            }
            // Sorted ascending so FirstOrDefault takes the smallest group of at least the wanted
            // size; the larger groups are asked for first.
            sDice.Sort();
            foreach (int number in numbers.OrderByDescending(n => n))
            {
                int sNumber = number;
                int sTemp = 0;
                //go through dies; once sNumber is 0 the jokers alone fill the group
                while (sNumber > 0 && (sTemp = sDice.FirstOrDefault(p => p >= sNumber)) == 0)
                {
                    //does not have 
                    if (sJoker <= 0)
                    {
                        return false;
                    }
                    sJoker--;
                    //discard one die
                    sNumber--;
                }
                // When jokers alone fill the group, sTemp is 0 and nothing is removed.
                if (sTemp > 0)
                {
                    sDice.Remove(sTemp);
                }
            }
            return true;
        }

        /// <summary>
        /// True if the jokers can fill every missing number from 1 to 5
        /// </summary>
        private bool HasStreet()
        {
            int sMissing = 0;
            for (int i = 1; i <= 5; i++)
            {
                if (GetNumDies(i,false) == 0)
                {
                    sMissing++;
                }
            }
            // E.g. 1,2,4,5,6: one number missing and one joker, so this is a street.
            return sMissing <= GetNumDies(6,false);
        }

        /// <summary>
        /// Get the number of dies with this number
        /// </summary>
        private int GetNumDies(int number, bool includeJoker = true)
        {
            int occ = 0;
            foreach (PokerDie d in dies)
            {
                if (d.Result == number)
                {
                    occ++;
                }
                else if (includeJoker && d.Result == 6)
                {
                    occ++;
                }
            }
            return occ;
        }
    }
}
