using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace GalsaNia.Game.Core.Util
{
    /// <summary>
    /// A list of handlers of one delegate type that can be added with += and removed with -=,
    /// invoked with loose arguments and cleared at once.
    /// </summary>
    public class EventUtil<T> where T : Delegate
    {
        private Delegate _handlers;

        public bool HasListeners
        {
            get { return _handlers != null; }
        }

        public static EventUtil<T> operator +(EventUtil<T> eventUtil, T handler)
        {
            if (eventUtil == null)
            {
                eventUtil = new EventUtil<T>();
            }
            eventUtil._handlers = Delegate.Combine(eventUtil._handlers, handler);
            return eventUtil;
        }

        public static EventUtil<T> operator -(EventUtil<T> eventUtil, T handler)
        {
            if (eventUtil != null)
            {
                eventUtil._handlers = Delegate.Remove(eventUtil._handlers, handler);
            }
            return eventUtil;
        }

        /// <summary>
        /// Calls every handler in the order they were added; an exception from a handler reaches
        /// the caller as it was thrown.
        /// </summary>
        public void Invoke(params object[] args)
        {
            Delegate handlers = _handlers;
            if (handlers == null)
            {
                return;
            }
            try
            {
                handlers.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        public Delegate[] GetInvocationList()
        {
            return _handlers == null ? new Delegate[0] : _handlers.GetInvocationList();
        }

        public void Clear()
        {
            _handlers = null;
        }
    }
}
