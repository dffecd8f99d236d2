/*
 * Event-triggered sounds that configure an AudioSource. The base class sets the priority and
 * scales the volume, and each subclass first pans or places the source and then calls the base.
 * When placement fails, ApplySettings returns false and the base settings are not applied.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Audio.EventSounds
{

    [Serializable]
    public class EventSound
    {

        public string eventId;
        public string soundId;
        public int priority;
        public float volume;

        public virtual bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            source.priority = priority;
            // Multiplies rather than assigns, so the event's volume scales whatever the source
            // already holds; e.g. 0.8 on a source at 0.5 gives 0.4.
            source.volume *= volume;
            return true;
        }

    }

    [Serializable]
    public class EventSound2d : EventSound
    {
        public float pan;
        public override bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            // A panLevel of 0 makes the source fully 2D, so the stereo pan takes effect.
            source.panLevel = 0f;
            source.pan = pan;
            return base.ApplySettings(source, app);
        }
    }

    [Serializable]
    public class EventSoundLocationed : EventSound
    {

        public string location;

        public override bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            // Matches the scene's EventSoundSource whose positionName equals location; the
            // AudioSource is parented to it at zero offset so it plays from that point.
            Behaviours.Audio.EventSoundSource src = app.SceneManager.FindBehaviour<Behaviours.Audio.EventSoundSource>(s => s.positionName == location);
            if (src != null) {

                source.transform.parent = src.transform;
                source.transform.localPosition = Vector3.zero;
                
                return base.ApplySettings(source, app);
            }
            Debug.LogWarning("The EventSound Source '" + location + "' was not found!");
            return false;
        }

    }

    [Serializable]
    public class EventSoundRelative : EventSound
    {
        public float x, y, z;

        public override bool ApplySettings(AudioSource source, AbstractGameApplication app)
        {
            SceneObjects.SceneCamera cam = app.CameraManager.CurrentCamera;

            // Parenting to the current camera keeps the offset (x, y, z) relative to the view as
            // the camera moves.
            source.transform.parent = cam.GameObject.transform;
            source.transform.localPosition = new Vector3(x, y, z);

            return base.ApplySettings(source, app);
        }

    }
    
}
