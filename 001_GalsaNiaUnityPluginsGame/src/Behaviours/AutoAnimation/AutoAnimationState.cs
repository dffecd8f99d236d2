/*
 * Holds the named animation items of one animation state in three lists (specials, transitions and
 * idles) and answers lookups over them. The Animations property joins the lists in a fixed order:
 * specials, then transitions, then idles. Every scan here uses that order, so when names repeat,
 * the first match in it wins. Copy, Merge and ApplySettings combine states while sharing the item
 * objects, and UpdateTime passes frame time on to every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation
{
    [Serializable]
    public class AutoAnimationState
    {
        public String                                   name;
        public List<AutoAnimationItem>                  Specials;
        public List<AutoAnimationIdleItem>              Idles;
        public List<AutoAnimationTransitionItem>        Transitions;

        public AutoAnimationState()
        {
            Specials    = new List<AutoAnimationItem>();
            Idles       = new List<AutoAnimationIdleItem>();
            Transitions = new List<AutoAnimationTransitionItem>();
        }

        public AutoAnimationItem GetSpecial(String animationName)
        {
            // LINQ First throws when no special has this name, so call HasAnimation first if a
            // miss is possible; transitions and idles are not searched.
            return Specials.First(animation => animation.Name == animationName);
        }

        public bool HasRandomAnimation(bool abortableOnly)
        {
            // Uses the same filter as GetRandomAnimation, so a true result means the random pick
            // has at least one candidate.
            foreach (var animation in Animations) {
                if (animation.MayPlayRandomly()) {
                    if (!abortableOnly || animation.Abortable) {
                        return true;
                    }
                }
            }
            return false;
        }

        public AutoAnimationItem GetRandomAnimation(bool abortableOnly)
        {
            var         list    = new List<AutoAnimationItem>();
            // Running sum of the candidates' PlayChance weights; it sets the upper bound of the
            // roll.
            var         chance  = 0.0f;

            // Possible Animations
            foreach (var animation in Animations) {
                if (animation.MayPlayRandomly()) {
                    if (!abortableOnly || animation.Abortable) {
                        list.Add(animation);
                        chance += animation.PlayChance;
                    }
                }
            }

            // Roll the dice
            var         random  = UnityEngine.Random.Range(0f,chance);

            // Search the result
            foreach (var animation in list) {
                // Weighted pick: with chances 1 and 3 the total is 4, and a roll of 2.5 gives 1.5
                // after the first item and -1.5 after the second, so the second is returned. The
                // 0.001 slack lets a roll at the very top of the range still land on the last item
                // despite float rounding.
                random -= animation.PlayChance;
                if (random <= 0.001f) {
                    return animation;
                }
            }
            Debug.LogWarning("Finding random animation in state '" + name + "' failed!");
            return null;
        }

        public AutoAnimationTransitionItem GetTransition(String targetState)
        {
            // Returns the first transition to the named state, or null if there is none.
            return Transitions.Find(   animation => animation.targetState == targetState );
        }

        public bool HasTransition(String targetState)
        {
            return Transitions.Exists( animation => animation.targetState == targetState );
        }

        public bool HasAnimation(String name)
        {
            // Checks the lists in the same order as GetAnimation, so the two methods agree on
            // which item a name finds.
            if (Specials.Exists( animation => animation.Name == name )) {
                return true;
            }
            if (Transitions.Exists( animation => animation.Name == name )) {
                return true;
            }
            if (Idles.Exists(       animation => animation.Name == name )) {
                return true;
            }
            return false;
        }

        public AutoAnimationItem GetAnimation(String name)
        {
            AutoAnimationItem       ret;

            ret = Specials.Find(    animation => animation.Name == name );
            if (ret != null) {
                return ret;
            }
            ret = Transitions.Find( animation => animation.Name == name );
            if (ret != null) {
                return ret;
            }
            ret = Idles.Find(       animation => animation.Name == name );
            if (ret != null) {
                return ret;
            }

            return null;
        }

        /// <summary>
        /// Only items whose names exist in both states are updated, each from the other state's
        /// matching item. Items found only in the other state are not added.
        /// </summary>
        internal void ApplySettings(AutoAnimationState state)
        {
            foreach (var animation in Animations) {
                if (state.HasAnimation(animation.Name)) {
                    animation.ApplySettings(state.GetAnimation(animation.Name));
                }
            }
        }

        internal AutoAnimationState Copy()
        {
            // The new lists hold the same item objects as this state, so ApplySettings or
            // UpdateTime on the copy also changes the original's items.
            return new AutoAnimationState() {
                name        = name,
                Specials    = new List<AutoAnimationItem>(Specials),
                Transitions = new List<AutoAnimationTransitionItem>(Transitions),
                Idles       = new List<AutoAnimationIdleItem>(Idles),
            };
        }

        internal void Merge(AutoAnimationState state)
        {
            // Items already here keep priority: an incoming item is added only when its list has
            // no item with the same name, and the incoming object itself is added rather than a
            // copy.
            foreach (var animation in state.Specials) {
                MergeItem(animation,Specials);
            }
            foreach (var animation in state.Transitions) {
                MergeItem(animation,Transitions);
            }
            foreach (var animation in state.Idles) {
                MergeItem(animation,Idles);
            }
        }

        private void MergeItem<T>(T item, List<T> target)
            where T: AutoAnimationItem
        {
            if (!target.Exists( animation => animation.Name == item.Name )) {
                target.Add(item);
            }
        }

        /// <summary>
        /// Forwards the same delta to every item in all three lists.
        /// </summary>
        internal void UpdateTime(float deltaTime)
        {
            foreach (var animation in Animations) {
                animation.UpdateTime(deltaTime);
            }
        }

        public IEnumerable<AutoAnimationItem> Animations
        {
            get {
                // Indexed loops read the lists as they are at each step, since the sequence is
                // produced lazily as the caller enumerates.
                for (var i = 0; i < Specials.Count; ++i) {
                    yield return Specials[i];
                }
                for (var i = 0; i < Transitions.Count; ++i) {
                    yield return Transitions[i];
                }
                for (var i = 0; i < Idles.Count; ++i) {
                    yield return Idles[i];
                }
            }
        }
    }
}
