/*
 * Lets a behaviour receive the persistence state it should apply.
 */
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public interface IPersistenceBehaviour
    {
        void SetPersistence(PersistenceState state);
    }
}
