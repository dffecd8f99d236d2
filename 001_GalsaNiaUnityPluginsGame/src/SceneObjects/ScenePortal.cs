/*
 * Wraps an off-mesh link so path building can tell whether a pair of positions crosses it, and
 * which transition animation to play from either end. Positions are compared by Vector3 equality
 * against the link's start and end transforms.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
	public class ScenePortal
	{
		private OffMeshLink _link;

		public ScenePortal(OffMeshLink link)
		{
			_link = link;
		}

		public bool Match(Vector3 p1, Vector3 p2)
		{
			if (p1 == _link.startTransform.position && p2 == _link.endTransform.position)
				return true;

			// The reverse direction counts only when the link is bidirectional.
			if (_link.biDirectional && (p2 == _link.startTransform.position && p1 == _link.endTransform.position))
				return true;

			return false;
		}

		internal bool HasTransitionAnimation(Vector3 p)
		{
			return !String.IsNullOrEmpty(GetTransitionAnimationName(p));
		}

		internal string GetTransitionAnimationName(Vector3 p)
		{
			// Without the identifier component on the link, the empty name makes
			// HasTransitionAnimation false.
			PortalAimationIdentifier id = _link.GetComponent<PortalAimationIdentifier>();
			if (id == null)
				return "";

			//if first matches, we're in 'from position'
			if (_link.startTransform.position == p)
				return id.FromAnimation;

			if (_link.endTransform.position == p)
				return id.ToAnimation;

			return "";
		}
	}
}
