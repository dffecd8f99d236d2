using System;
using System.Collections.Generic;
using System.Reflection;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Sequence
{
    /// <summary>
    /// Builds sequence actions by type name ("Fade" or "FadeAction", any case) from the core
    /// action classes; subclasses map the same names to their own subclasses first.
    /// </summary>
    public class BaseActionFactory
    {
        private const string CoreActionNamespace = "GalsaNia.Game.Core.Assets.Sequence.Actions";

        protected IDataBindingFactory _bindingFactory;
        private Dictionary<string, Type> _coreActions;

        public virtual void Initialize(IDataBindingFactory bindingFactory)
        {
            _bindingFactory = bindingFactory;
            _coreActions = GetActionsByNamespace(typeof(SeqAction).Assembly, CoreActionNamespace);
        }

        /// <summary>
        /// The action classes of the namespace, keyed by the name of the core action each one
        /// derives from (or is), with and without the "Action" suffix.
        /// </summary>
        public Dictionary<string, Type> GetActionsByNamespace(Assembly assembly, string ns)
        {
            Dictionary<string, Type> actions = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (Type type in assembly.GetTypes())
            {
                if (type.Namespace != ns || type.IsAbstract || !typeof(SeqAction).IsAssignableFrom(type))
                {
                    continue;
                }
                Type core = type;
                while (core != null && !(core.Assembly == typeof(SeqAction).Assembly && core.Namespace == CoreActionNamespace))
                {
                    core = core.BaseType;
                }
                if (core == null || core == typeof(SeqAction))
                {
                    continue;
                }
                string name = core.Name;
                actions[name] = type;
                if (name.EndsWith("Action", StringComparison.Ordinal) && name.Length > "Action".Length)
                {
                    actions[name.Substring(0, name.Length - "Action".Length)] = type;
                }
            }
            return actions;
        }

        /// <summary>
        /// Null for an empty or unknown name.
        /// </summary>
        public virtual SeqAction BuildActionByTypeName(string type)
        {
            Type actionType;
            if (string.IsNullOrEmpty(type) || _coreActions == null || !_coreActions.TryGetValue(type, out actionType))
            {
                return null;
            }
            return BuildActionByType(actionType);
        }

        public SeqAction BuildActionByType(Type type)
        {
            return (SeqAction)Activator.CreateInstance(type, true);
        }
    }
}
