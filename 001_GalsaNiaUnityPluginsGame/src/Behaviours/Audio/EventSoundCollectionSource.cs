/*
 * Scene component that holds the EventSoundCollection assets assigned to it.
 */
using GalsaNia.UnityPlugins.Game.Audio.EventSounds;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{

    public class EventSoundCollectionSource : MonoBehaviour
    {

        public EventSoundCollection[] datas;

    }

}
