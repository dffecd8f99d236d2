/*
 * Base for animation tree nodes that bridge two states: it checks whether a switch is possible,
 * starts it, reports completion and hands over to the next node.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Animation
{

    public abstract class IAnimationTransition : IAnimationTreeNode
    {
        public abstract bool IsTransitionPossible(IAnimationTreeNode current);
        public abstract bool IsTransitionComplete();

        public abstract void BeginTransition(IAnimationTreeNode current);
        public abstract void EndTransition(IAnimationTreeNode next);

        public IAnimationTransition(UnityEngine.Animation anim)
            : base(anim)
        { } 
    }
}
