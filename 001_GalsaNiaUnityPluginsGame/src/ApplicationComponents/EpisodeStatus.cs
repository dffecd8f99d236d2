/*
 * Enumerates the states an episode can be in, using gapped numeric values from 0 to 100.
 */
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public enum EpisodeStatus
    {
        Installed = 0,
        Installing = 10,
        Downloadable = 20,
        ComingSoon = 25,
        Unavailable = 30,
        Unknown = 100
    }
}
