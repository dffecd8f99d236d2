/*
 * Lets a behaviour receive the speech provider that reports audio level and talking state.
 */
using GalsaNia.UnityPlugins.Game.Behaviours.Character;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public interface ISpeachBehaviour
    {
        // ReSharper disable once UnusedParameter.Global
        void SetSpeechProvider(ISpeachProvider provider);
    }
}
