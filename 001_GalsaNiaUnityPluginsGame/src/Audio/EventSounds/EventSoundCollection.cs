/*
 * Asset that groups sound clips and event sound definitions, keeping one list per event subclass
 * so each serializes with its own fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio.EventSounds
{

    public class EventSoundCollection : ScriptableObject
    {

        public List<SoundAsset> assets; 
        public List<EventSound2d> events2d;
        public List<EventSoundLocationed> eventsLocationed;
        public List<EventSoundRelative> eventsRelative;

    }

}
