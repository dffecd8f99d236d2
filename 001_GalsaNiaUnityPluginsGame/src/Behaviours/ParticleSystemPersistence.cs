/*
 * Restores the attached particle system's playing flag from a PersistenceState and writes it back
 * when the system is started. SetPersistence must run first, because ActivateParticleSystem writes
 * to the state it stores.
 */
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemPersistence : MonoBehaviour, IPersistenceBehaviour
    {
        private static readonly string PERSISTENCE_IS_PLAYING = "ParticleSystemIsPlaying";

        private PersistenceState _state;

	    public void SetPersistence( PersistenceState state )
	    {
	        _state = state;

            //prefill the value with the default but allow it do be overriden
            bool isPlaying = _state.GetData<bool>(PERSISTENCE_IS_PLAYING, "value", particleSystem.isPlaying);
            // A stored false never stops a system that is already running; it only skips the Play
            // call.
            if (isPlaying)
	            particleSystem.Play();
	    }

	    public void ActivateParticleSystem()
	    {
            particleSystem.Play();

            // The flag is written under the same key and "value" field that SetPersistence reads,
            // so a later restore starts the system again.
            _state.SetData<bool>(PERSISTENCE_IS_PLAYING, "value", particleSystem.isPlaying);
        }
    }
}
