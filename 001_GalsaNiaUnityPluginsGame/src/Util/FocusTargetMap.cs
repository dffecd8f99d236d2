/*
 * Picks a camera focus point for a position from the objects tagged ShotGuide in the loaded scene.
 * Rebuild copies each guide's position, and the position of its first child if it has one, into a
 * list. Update finds the guide nearest to the given position and returns that guide's child
 * position, or the input position when the guide has no child. The chosen guide is kept until
 * another is clearly closer, so the result does not flip between two guides at similar distance.
 * After Clear, or before any Rebuild, Update returns its input unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    /// <summary>
    /// Speichert für jeden ShotGuide innerhalb der Zone, den Fokus des Objekts, falls es eins hat. Falls ein Objekt keinen Fokus hat,
    /// wird die übergebene Position verwendet.
    /// </summary>
    public class FocusTargetMap
    {
        /// <summary>
        /// Guide chosen by the last Update, kept between calls so that switching to another guide
        /// can be damped.
        /// </summary>
        private MapEntry _current;
        /// <summary>
        /// Null before Rebuild and after Clear; Update treats null as pass-through.
        /// </summary>
        private List<MapEntry> _map;

        internal void Clear()
        {
            _current = null;
            _map = null;
        }

        internal void Rebuild(FilterManager filter = null)
        {
            _map = new List<MapEntry>();
            _current = null;
            var eventsLevel = GameObject.FindGameObjectsWithTag("ShotGuide");
            foreach (var e in eventsLevel)
            {
                if (filter == null || filter.IsValid(e))
                {
                    // Positions are copied when the entry is built, so a guide that moves later
                    // keeps its old position here until the next Rebuild.
                    _map.Add(new MapEntry(e));
                }
            }
        }

        internal Vector3 Update(Vector3 pos)
        {
            if (_map == null)
            {
                _current = null;
                return pos;
            }

            // The list is sorted only to take its nearest entry; an empty list gives null.
            var next =
                    _map.OrderBy(entry => entry.Distance(pos)).
                         FirstOrDefault();
            // The first call after Rebuild takes the nearest guide directly; with no guides,
            // _current stays null.
            if (_current == null)
            {
                _current = next;
            }
            else if (next != null && next.Distance(pos) < 0.9 * _current.Distance(pos))
            {
                // Switches only when the nearest guide is under 90% of the current guide's
                // distance. With the current guide 10 units away, a guide at 9.5 is ignored but
                // one at 8.9 takes over.
                _current = next;
            }

            if (_current != null && _current.HasTarget)
            {
                return _current.Target;
            }
            else
            {
                return pos;
            }
        }

        private class MapEntry
        {
            private Vector3 _reference;
            private Vector3 _target;
            private bool _hasTarget;

            public MapEntry(GameObject source)
            {
                _reference = source.transform.position;
                // Only the first child counts as the focus target; any further children are
                // ignored.
                if (source.transform.childCount > 0)
                {
                    _hasTarget = true;
                    _target = source.transform.GetChild(0).transform.position;
                }
            }

            public float Distance(Vector3 pos)
            {
                // Distance is measured to the guide itself, not to its target.
                return Vector3.Distance(pos, _reference);
            }

            public bool HasTarget
            {
                get { return _hasTarget; }
            }

            public Vector3 Target
            {
                get { return _target; }
            }
        }
    }
}
