/*
 * Moves the AttachmentSource transform of attached scene objects onto this object's transform.
 * Attach captures the object's start pose. For `delay` seconds, LateUpdate lerps the object from
 * that pose to this transform, then snaps it every frame and fires the completion callback once.
 * Entries stay in the list and keep following until Detach removes them.
 */
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
    public class AttachmentTargetIdentifier : MonoBehaviour
    {
        public string Identifier;

        private List<AttachmentInfo> _attachments = new List<AttachmentInfo>();

        /// <summary>
        /// Per-attachment state: the start pose captured at Attach, elapsed time against the delay,
        /// and a one-shot callback.
        /// </summary>
        private class AttachmentInfo
        {
            public SceneObjects.SceneObjectBase sob;
            public Vector3 startPos;
            public Quaternion startRot;

            public float delay;
            public float currTime;

            public ApplicationActionCompleteCallback callback;

            public bool TweenDone()
            {
                return currTime >= delay;
            }

            public void Update(float dt)
            {
                currTime += dt;
            }
        }

        internal void Detach(SceneObjects.SceneObjectBase sceneObjectBase)
        {
            // Removes every entry for the object, including duplicates from repeated Attach calls.
            _attachments.RemoveAll(a => a.sob == sceneObjectBase);
        }

        internal void Attach(SceneObjects.SceneObjectBase sceneObjectBase, float delay, ApplicationActionCompleteCallback onComplete)
        {
            AttachmentInfo ai = new AttachmentInfo();
            ai.sob = sceneObjectBase;
            ai.startPos = sceneObjectBase.AttachmentSource.transform.position;
            ai.startRot = sceneObjectBase.AttachmentSource.transform.rotation;
            ai.delay = delay;
            ai.callback = onComplete;
            _attachments.Add(ai);
        }

        public void LateUpdate()
        {
            foreach (var a in _attachments)
            {
                if (a.sob.AttachmentSource == null)
                {
                    // An entry whose source has gone is skipped but stays in the list.
                    continue;
                }
                if(a.TweenDone()) {
                    a.sob.AttachmentSource.transform.position = transform.position;
                    a.sob.AttachmentSource.transform.rotation = transform.rotation;
                    if (a.callback != null) {
                        a.callback(ApplicationActionResult.Success);
                        // Nulling the callback makes it fire only once while the entry keeps
                        // following.
                        a.callback = null;
                    }
                } else {
                    a.Update(UnityEngine.Time.deltaTime);
                    // Time advances before the division, so t can reach or pass 1 on the last
                    // tween frame, which Lerp clamps. With a delay of 0, TweenDone is already
                    // true, so this branch and its division are never reached.
                    float t = a.currTime / a.delay;

                    a.sob.AttachmentSource.transform.position = Vector3.Lerp(a.startPos, transform.position, t);
                    a.sob.AttachmentSource.transform.rotation = Quaternion.Lerp(a.startRot, transform.rotation, t);
                }
            }
        }
    }
}
