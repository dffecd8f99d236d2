/*
 * Turns a list of navigation positions into path nodes: portal hops become animation or teleport
 * nodes, and other positions become walk nodes. Create reads the positions pairwise from a queue.
 * JoinFront and JoinBack add an endpoint only when it lies over 0.05 from the current end. Length
 * sums ground-plane distance between node targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;


namespace GalsaNia.UnityPlugins.Game.SceneObjects.Pathing
{
	public class Path
	{
		public List<IPathNode> Nodes = new List<IPathNode>();

		public void JoinFront(Vector3 start)
		{
			if (Nodes.Count == 0 || Nodes.First().Distance(start) > .05f)
			{
				Nodes.Insert(0, new WalkNode(start));
			}
		}

		public void JoinBack(Vector3 target)
		{
			if (Nodes.Count == 0 || Nodes.Last().Distance(target) > .05f)
			{
				Nodes.Add(new WalkNode(target));
			}
		}

		public static Path Create(Vector3[] nodes, List<ScenePortal> portals, SceneCharacter agent)
		{
			var p = new Path();
			var openList = new Queue<Vector3>(nodes);

			// Each pass consumes one position, and a portal match also consumes the next. So A, B,
			// C with a portal on A to B gives one portal node and leaves C for JoinBack.
			while (openList.Count > 1)
			{
				var p1 = openList.Dequeue();
				var p2 = openList.Peek();
				var portal = portals.Find(candidate => candidate.Match(p1, p2));

				if (portal != null)
				{
					openList.Dequeue();
					bool haveAnimation = portal.HasTransitionAnimation(p1);
					if (haveAnimation)
					{
						AnimationClip clip;
						AnimationReference reference;
						string animationName = portal.GetTransitionAnimationName(p1);
						if(agent.GetAnimation(animationName, out clip, out reference))
						{
							p.Nodes.Add(new AnimationNode(clip, reference));
							continue;
						}
						else
							Debug.LogWarning("Unable to set Portal Transiton animation '" + animationName + "' for agent '" + agent.Identifier.AssetId + "'");
					}

					// Reached when the portal has no transition animation or the agent lacks the
					// named clip.
					p.Nodes.Add(new TeleportNode(p1, p2));
				}
				else
				{
					p.Nodes.Add(new WalkNode(p1));
				}
			}

			if (openList.Count > 0)
			{
				p.JoinBack(openList.Dequeue());
			}

			return p;
		}

		public float Length
		{
			get
			{
				float length = 0;
				for (int i = 1; i < Nodes.Count; i++)
				{
					var b = Nodes[i].TargetPosition - Nodes[i - 1].TargetPosition;
					// Height is ignored, so a step from (0,0,0) to (3,5,4) adds 5.
					b.y = 0;
					length += b.magnitude;
				}

				return length;
			}
		}

		public IPathNode GetNext(TeleportNode tpNode)
		{
			int idx = Nodes.IndexOf(tpNode);
			if (idx >= 0 && (idx + 1) < Nodes.Count)
			{
				return Nodes[idx + 1];
			}
			else
			{
				return null;
			}
		}
	}
}
