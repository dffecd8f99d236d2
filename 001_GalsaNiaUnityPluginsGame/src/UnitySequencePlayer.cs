/*
 * Extends the sequence player with resource handling. Starting a sequence first preloads the
 * animations and visual states its actions use. Stopping it tells every auto-animation controller
 * in the scene to drop what it holds for that sequence. Resources are keyed by the sequence and
 * reached through the scene object each action names and the AbstractAutoAnimationController on
 * that object.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.StateChart.Engine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game
{
    public class UnitySequencePlayer : ActionSequencePlayer
    {
        AbstractGameApplication _application;

        public UnitySequencePlayer(AbstractGameApplication application, GameContext context) : base(context)
        {
            _application = application;
        }

        /// <summary>
        /// Resources are requested before the base start logic runs; sequences with a null Id are
        /// skipped inside CollectResources.
        /// </summary>
        override protected void StartSequence(ActionSequence seq, int channel) {
            CollectResources(seq);
            base.StartSequence(seq, channel);
        }
        
        /// <summary>
        /// Release happens before the base stop logic, and again only for sequences that have an
        /// Id.
        /// </summary>
        override protected void StopSequence(ActionSequence seq, int channel) {
            ReleaseResources(seq);
            base.StopSequence(seq, channel);
        }

        /// <summary>
        /// Peeks at the head of channel -1's queue without removing it and preloads that sequence
        /// ahead of its start; an absent or empty queue does nothing. When that sequence later
        /// starts, CollectResources runs for it again.
        /// </summary>
        public void PreloadActiveSequence() {
            if (sequenceQueues.ContainsKey(-1) && sequenceQueues[-1].Count > 0) {
                CollectResources(sequenceQueues[-1].Peek());
            }
        }

        /// <summary>
        /// An action that implements both interfaces gets both its animation and its visual state
        /// preloaded.
        /// </summary>
        void CollectResources(ActionSequence seq) {
            if (seq.Id == null) { return; }
            
            foreach (SeqAction action in seq.GetActions()) {
                if (action is IAnimationUser) {
                    LoadAnimation(seq, action as IAnimationUser);
                }

                if (action is IVisualStateUser) {
                    LoadVisualState(seq, action as IVisualStateUser);
                }
            }
        }

        void ReleaseResources(ActionSequence seq) {
            if (seq.Id == null) { return; }
            // Every AbstractAutoAnimationController found in the scene is told to release this
            // sequence, whether or not it preloaded anything for it, so each stop performs a full
            // scene search.
            foreach (AbstractAutoAnimationController behaviour in GameObject.FindSceneObjectsOfType(typeof(AbstractAutoAnimationController))) {
                behaviour.ReleaseSequence(seq);
            }
        }
        
        /// <summary>
        /// Scene objects that cannot be resolved, or that carry no controller, are skipped, so
        /// preloading is best effort. LoadVisualState below follows the same path.
        /// </summary>
        void LoadAnimation(ActionSequence seq, IAnimationUser animationAction) {
            SceneObjectBase sceneObject = _application.SceneManager.GetObject(animationAction.GetSceneObjectId());
            if (sceneObject != null) {
                AbstractAutoAnimationController controller = sceneObject.GameObject.GetComponent<AbstractAutoAnimationController>();
                if (controller != null)
                    controller.PreloadAnimation(seq, animationAction.GetAnimation());
            }
        }

        void LoadVisualState(ActionSequence seq, IVisualStateUser visualStateAction) {
            SceneObjectBase sceneObject = _application.SceneManager.GetObject(visualStateAction.GetSceneObjectId());
            if (sceneObject != null) {
                AbstractAutoAnimationController controller = sceneObject.GameObject.GetComponent<AbstractAutoAnimationController>();
                if (controller != null)
                    controller.PreloadVisualState(seq, visualStateAction.GetVisualState());
            }
        }
    }
}
