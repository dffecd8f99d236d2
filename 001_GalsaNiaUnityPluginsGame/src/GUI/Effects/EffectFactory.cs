/*
 * Shortcuts that build EaseEffect instances animating the "Alpha" property between two values over
 * a duration; the fade-in and fade-out helpers fix the range to 0 to 1 and 1 to 0 and pass the
 * children and blocking flags through.
 */
namespace GalsaNia.UnityPlugins.Game.GUI.Effects
{
    public class EffectFactory
    {
        public static EaseEffect AlphaFade(float from, float to, float duration, bool children = false, bool blocking = true)
        {
            return new EaseEffect("Alpha", from, to, duration, blocking) { UpdateChildren = children };
        }

        public static EaseEffect AlphaFadeIn(float duration, bool children = false, bool blocking = true)
        {
            return AlphaFade(0, 1, duration, children, blocking);
        }

        public static EaseEffect AlphaFadeOut(float duration, bool children = false, bool blocking = true)
        {
            return AlphaFade(1, 0, duration, children, blocking);
        }

    }
}
