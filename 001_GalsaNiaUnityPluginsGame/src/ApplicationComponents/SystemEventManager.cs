/*
 * An application component that owns a list of system event handlers and forwards initialization,
 * per-frame updates and application state changes to them. Subclasses add handlers in
 * CreateHandlers. Init then orders them by ascending Priority, initializes each in that order and
 * marks the component initialized. Later updates and state changes reach the handlers in the same
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.SystemEventHandlers;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    public class SystemEventManager : AbstractApplicationComponent
    {
        protected List<AbstractSystemEventHandler> _handlers = new List<AbstractSystemEventHandler>();

        public SystemEventManager(AbstractGameApplication application) : base(application) { }

        public override void Init()
        {
            CreateHandlers();

            // sort by prio
            _handlers = _handlers.OrderBy(handler => handler.Priority).ToList();

            // initialize
            _handlers.ForEach(handler => handler.Init());

            SetInitialized();
        }

        /// <summary>
        /// Adds nothing here; subclasses override it to fill _handlers, and Init calls it before
        /// sorting.
        /// </summary>
        public virtual void CreateHandlers()
        {
            
        }

        public override void OnUpdate()
        {
            foreach (var handler in _handlers)
            {
                handler.OnUpdate();
            }
        }

        public override void OnApplicationStateChanged(ApplicationState oldState, ApplicationState newState)
        {
            _handlers.ForEach(handler => handler.OnApplicationStateChanged(oldState, newState));
        }
    }
}
