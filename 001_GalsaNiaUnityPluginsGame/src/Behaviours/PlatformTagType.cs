/*
 * Two-value platform category: standalone or consoles.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public enum PlatformTagType
    {
        Standalone,
        Consoles
    }
}
