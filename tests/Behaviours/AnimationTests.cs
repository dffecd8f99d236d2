/*
 * Checks that SimpleAnimationController plays a clip registered on the object's Animation
 * component through to its end. The clip reports playing after one step, and the completion
 * callback reports Success. The visual-state event then reports "open@end", and the object was
 * last sampled with that clip at its 0.5 s end time.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    public class AnimationTests
    {
        [Fact]
        public void APlayedClipEndsInItsEndPose()
        {
            FrameLoop.Reset();
            GameObject go = new GameObject("chest");
            go.SetActive(false);
            SimpleAnimationController controller = go.AddComponent<SimpleAnimationController>();
            // Relies on adding the controller having also added an Animation component, since
            // GetComponent must not return null here.
            go.GetComponent<Animation>().AddClip(AnimationClip.CreateBlank("open", 0.5f), "open");
            controller.visualStates = new List<SimpleAnimationController.SimpleVisualStateData>();
            go.SetActive(true);

            string state = null;
            ApplicationActionResult? result = null;
            controller.RegisterVisualStateChangedEvent((sender, s) => state = s);
            controller.PlayAnimation("open", false, r => result = r);
            FrameLoop.Step();
            Assert.True(controller.IsPlaying("open"));
            // The wait is capped at 30 steps, so a callback that never fires fails at the
            // assertion below rather than looping forever.
            for (int i = 0; i < 30 && result == null; i++)
            {
                FrameLoop.Step();
            }

            Assert.Equal(ApplicationActionResult.Success, result);
            Assert.Equal("open@end", state);
            Assert.Equal("open", go.SampledClip.name);
            Assert.Equal(0.5f, go.SampledTime);
        }
    }
}
