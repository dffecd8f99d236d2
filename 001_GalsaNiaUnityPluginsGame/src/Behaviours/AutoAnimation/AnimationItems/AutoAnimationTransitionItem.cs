/*
 * Copies a transition item's target state along with the base item settings, so a transition keeps
 * pointing at the state it leads to.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems
{
    [Serializable]
    public class AutoAnimationTransitionItem:AutoAnimationItem
    {
        public String       targetState;

        internal override void ApplySettings(AutoAnimationItem autoAnimationItem)
        {
            base.ApplySettings(autoAnimationItem);
            // Settings from a plain item still go through the base copy, but targetState is left
            // unchanged.
            if (autoAnimationItem is AutoAnimationTransitionItem) {
                this.targetState = (autoAnimationItem as AutoAnimationTransitionItem).targetState;
            }
        }
    }
}
