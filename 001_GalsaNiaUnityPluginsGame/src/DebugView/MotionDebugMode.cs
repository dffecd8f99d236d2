/*
 * Collects the position and rotation errors reported by each AvatarController's OnTargetMatching
 * event, keyed by the controller's object name. The constructor subscribes to the controllers
 * present when it runs. OnSceneChange unsubscribes before a scene change and OnSceneChanged
 * subscribes to the controllers found afterward, so handlers track the loaded scene. Collected
 * samples are kept across scene changes, and controllers that share a name are merged into one
 * list. PrintContent shows the sample count and the mean angle and position error for each name.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
	internal class MotionDebugMode : DebugMode
	{
		private struct MotionErrorData
		{
			public Vector3 Pos;
			public float Angle;
		}
		
		public override string Name
    	{
			get
			{
	            return "Motion";
			}
    	}

    	public override string Description
    	{
			get 
			{
				return "";
			}
    	}
		
		private Dictionary<string, List<MotionErrorData>> _data = new Dictionary<string, List<MotionErrorData>>();

		public MotionDebugMode(DebugView view): base(view)
    	{
			foreach(AvatarController c in UnityEngine.Object.FindObjectsOfType<AvatarController>())
			{
				c.OnTargetMatching += OnMotionError;
			}
    	}
		
		public override void Update()
		{
		}
		
		public override void OnSceneChange(SceneChangeRequest request)
		{
			base.OnSceneChange(request);
			
			foreach(AvatarController c in UnityEngine.Object.FindObjectsOfType<AvatarController>())
			{
				c.OnTargetMatching -= OnMotionError;
			}
		}
		
		public override void OnSceneChanged(GalsaNia.UnityPlugins.Game.SceneChange.SceneChangeRequest request)
		{
			base.OnSceneChanged(request);
			
			foreach(AvatarController c in UnityEngine.Object.FindObjectsOfType<AvatarController>())
			{
				c.OnTargetMatching += OnMotionError;
			}
		}
		
		private void OnMotionError(AvatarController sender, Vector3 posError, float rotError)
		{
			// The first error from a given name creates its list, so every list in _data holds at
			// least one sample.
			if (!_data.ContainsKey(sender.name))
			{
				_data[sender.name] = new List<MotionErrorData>();
			}
			
			_data[sender.name].Add( new MotionErrorData() { Angle=rotError,Pos=posError } );
		}
		
		public override void PrintContent()
		{
			foreach(KeyValuePair<string, List<MotionErrorData>> pair in _data)
			{
				int count = pair.Value.Count;
				GUILayout.Label(pair.Key + " #"+count+" samples");
				// Guards the averages, since Average throws and the 1/count scale divides by zero
				// on an empty list.
				if (count > 0)
				{
					GUILayout.Label("Angle: "+pair.Value.Average(md => md.Angle));
					
					Vector3 pos = Vector3.zero;
					foreach(Vector3 v in pair.Value.Select(md => md.Pos))
					{
						pos += v;
					}
					
					// The summed position is scaled by 1/count to get the mean; for example,
					// errors (1,0,0) and (3,0,0) give X:2.000.
					pos *= 1.0f / count;
					
					GUILayout.Label("Pos X:"+pos.x.ToString("0.000")+" Y:"+pos.y.ToString("0.000")+" Z:"+pos.z.ToString("0.000"));
				}
				
				GUILayout.Label(" ");
			}
		}
	}
}
