/*
 * Always returns a new instance of one fixed concrete application class.
 */
namespace GalsaNia.UnityPlugins.Game.GameApplications
{
    public class GameApplicationFactory
    {
        public static AbstractGameApplication CreateInstance()
        {
            return new WiiUGameApplication();
        }
    }
}
