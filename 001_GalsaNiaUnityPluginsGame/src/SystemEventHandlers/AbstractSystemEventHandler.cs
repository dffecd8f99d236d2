/*
 * Base for system event handlers: the init, per-update and application-state-change hooks default
 * to doing nothing, and each handler must report a Priority.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SystemEventHandlers
{
	public abstract class AbstractSystemEventHandler
	{
		public virtual void Init()
		{

		}

		internal virtual void OnUpdate()
		{

		}

		internal virtual void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
		{

		}

		public abstract int Priority { get; }
	}
}
