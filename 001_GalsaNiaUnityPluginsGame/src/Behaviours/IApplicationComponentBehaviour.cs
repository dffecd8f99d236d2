namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    /// <summary>
    /// Hands a behaviour the application component it works with.
    /// </summary>
    public interface IApplicationComponentBehaviour<T>
    {
        // ReSharper disable once UnusedParameter.Global
        void SetComponent(T component);
    }
}
