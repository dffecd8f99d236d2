/*
 * Builds sequence actions by type name, checking action types found in this assembly's
 * GalsaNia.UnityPlugins.Game.Sequence namespace before the base factory's. Initialize must run
 * before BuildActionByTypeName, because it fills the lookup table that method reads. Any built
 * action that implements IUnityAction receives the application given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.StateChart.Engine;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnitySequenceActionFactory : BaseActionFactory
    {
        protected Dictionary<string, Type> knownUnityActions;

        private AbstractGameApplication _application;
        public UnitySequenceActionFactory(AbstractGameApplication application)
        {
            _application = application;
        }
        public override void Initialize(IDataBindingFactory bindingFactory)
        {
            base.Initialize(bindingFactory);
            knownUnityActions = GetActionsByNamespace(Assembly.GetExecutingAssembly(), "GalsaNia.UnityPlugins.Game.Sequence");
        }
        public override SeqAction BuildActionByTypeName(string type)
        {
            if (!string.IsNullOrEmpty(type) && knownUnityActions.ContainsKey(type))
            {
                Type actionType = knownUnityActions[type];

                SeqAction action = BuildActionByType(actionType);
                if (action is IUnityAction)
                    (action as IUnityAction).SetApplication(_application);
                return action;
            }

            // Null, empty or unregistered names fall through to the base factory.
            return base.BuildActionByTypeName(type);
        }
    }
}
