/*
 * Tests that LegacyAutoAnimationController reaches a requested visual state by the shortest chain
 * of transitions in its config. It loads each transition's clip through the ResourceManager's
 * animation provider and raises the visual-state event for each state reached. The test provider
 * records every clip name it is asked for. It hands blank clips back one frame late through a
 * coroutine, so the controller has to wait for loads across steps. The theory runs with random
 * play on and off.
 */
using System;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation.AnimationItems;
using GalsaNia.UnityPlugins.Game.ResourceData;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    public class AutoAnimationTests
    {
        // Hands out a blank 0.2 s clip per name, as the episode's animation bundle would, a frame later.
        private class ClipProvider : IAnimationResourceProvider
        {
            /// <summary>
            /// Clip names in the order they were requested; the test compares this against the
            /// expected transition chain.
            /// </summary>
            public readonly List<string> Loaded = new List<string>();
            public void SetEpisode(string episode) { }
            public void UnloadAll() { }
            public AnimationClip LoadAnimation(string name, AutoAnimationResourceInfo info)
            {
                Loaded.Add(name);
                return AnimationClip.CreateBlank(name, 0.2f);
            }
            public bool LoadAnimationAsync(string name, AutoAnimationResourceInfo info, Action<AnimationClip> onLoaded)
            {
                AnimationClip clip = LoadAnimation(name, info);
                // Each asynchronous load gets its own "loader" object, whose coroutine delivers
                // the clip.
                new GameObject("loader").AddComponent<Loader>().Deliver(clip, onLoaded);
                return true;
            }
        }

        private class Loader : MonoBehaviour
        {
            public void Deliver(AnimationClip clip, Action<AnimationClip> onLoaded)
            {
                StartCoroutine(Later(clip, onLoaded));
            }
            private System.Collections.IEnumerator Later(AnimationClip clip, Action<AnimationClip> onLoaded)
            {
                // Yielding null defers the callback to a later frame, so the clip arrives only on
                // a following FrameLoop.Step.
                yield return null;
                onLoaded(clip);
            }
        }

        /// <summary>
        /// Builds a state from strings of the form "transition&gt;target"; for example, "a2b&gt;b"
        /// adds transition a2b leading to state b. Every string must contain '&gt;'.
        /// </summary>
        private static AutoAnimationState State(string name, params string[] transitions)
        {
            AutoAnimationState state = new AutoAnimationState { name = name };
            foreach (string t in transitions)
            {
                string[] parts = t.Split('>');
                state.Transitions.Add(new AutoAnimationTransitionItem { name = parts[0], targetState = parts[1] });
            }
            return state;
        }

        /// <summary>
        /// Random play is off unless the scene object's status turns it on; the chain plays either way.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SetVisualStatePlaysTheShortestTransitionChain(bool randomPlay)
        {
            FrameLoop.Reset();
            AutoAnimationConfig config = ScriptableObject.CreateInstance<AutoAnimationConfig>();
            // The graph is default→a, a→c or b, and c→b. Reaching b from default takes d2a then
            // a2b (two steps) instead of d2a, a2c, c2b (three). Because a2c is listed before a2b,
            // taking the first listed transition would fail.
            config.states.Add(State("default", "d2a>a"));
            config.states.Add(State("a", "a2c>c", "a2b>b"));
            config.states.Add(State("c", "c2b>b"));
            config.states.Add(State("b"));
            ClipProvider provider = new ClipProvider();
            ResourceManager resources = new ResourceManager(null);
            resources.SetAnimationResourceProvider(provider);

            GameObject go = new GameObject("door");
            go.SetActive(false);
            LegacyAutoAnimationController controller = go.AddComponent<LegacyAutoAnimationController>();
            controller.config = config;
            controller.additionalConfigs = new List<AutoAnimationConfig>();
            controller.SetComponent(resources);
            go.SetActive(true);
            // The controller is told its preloading is done before the status and the request are
            // given.
            controller.PreloadComplete();
            controller.SetStatus(randomPlay);

            List<string> states = new List<string>();
            controller.RegisterVisualStateChangedEvent((sender, state) => states.Add(state));
            ApplicationActionResult? result = null;
            controller.SetVisualState("b", false, r => result = r);
            // At most 40 steps, which is enough for two clips of 0.2 s, each arriving a frame
            // late.
            for (int i = 0; i < 40 && result == null; i++)
            {
                FrameLoop.Step();
            }

            Assert.Equal(ApplicationActionResult.Success, result);
            // Only the clips on the chosen path are loaded, so no clip for a2c or c2b.
            Assert.Equal(new[] { "d2a", "a2b" }, provider.Loaded);
            // The event reports each state reached along the way, not the starting "default".
            Assert.Equal(new[] { "a", "b" }, states);
            Assert.Equal("b", controller.CurrentState.name);
        }
    }
}
