/*
 * Checks DreamEffect's tweening. A one-second PlayAnimation towards distortion 10 and falloff 50
 * is part way after 15 rendered frames. It is finished after 35, with its callback run and the
 * effect still enabled. Tweening both values back to zero over half a second ends with the effect
 * switched off.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    public class ImageEffectTests
    {
        // Drives the effect as the camera's ImageEffects does each rendered frame.
        private static void Render(DreamEffect dream, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                FrameLoop.Step();
                // Only an enabled effect is advanced, so after the tween out switches it off its
                // factors stay where they ended.
                if (dream.Enabled)
                {
                    dream.UpdateAnimation();
                    // Fresh 8×8 source and destination textures are made each frame at High
                    // quality, with null as the last argument.
                    dream.OnRenderImage(new RenderTexture(8, 8, 0), new RenderTexture(8, 8, 0), QualityManager.QualityLevel.High, null);
                }
            }
        }

        [Fact]
        public void TheDreamEffectTweensInAndSwitchesOffAfterTweeningOut()
        {
            FrameLoop.Reset();
            DreamEffect dream = new DreamEffect();
            dream.Init();
            bool finished = false;
            dream.PlayAnimation(new DreamFXParameters { Distortion = 10f, Falloff = 50f }, 1f, () => finished = true);

            Render(dream, 15);
            // The wide ranges only check that the tween is part way, not its exact curve.
            Assert.InRange(dream.distortionFactor, 4f, 6f);
            Assert.InRange(dream.falloffFactor, 20f, 30f);
            Render(dream, 20);
            Assert.True(finished);
            Assert.Equal(10f, dream.distortionFactor);
            Assert.True(dream.Enabled);

            // A tween to zero is expected to disable the effect once it ends, unlike the tween in
            // above, which left it enabled.
            dream.PlayAnimation(new DreamFXParameters { Distortion = 0f, Falloff = 0f }, 0.5f, () => { });
            Render(dream, 20);
            Assert.Equal(0f, dream.distortionFactor);
            Assert.False(dream.Enabled);
        }
    }
}
