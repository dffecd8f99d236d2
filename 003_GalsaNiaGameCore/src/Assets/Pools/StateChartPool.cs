using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Scripting;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The chapter's state chart instances, one per &lt;scxml id="..."&gt; of statecharts.xml,
    /// found by that id; all run their scripts through the default data binding.
    /// </summary>
    public static class StateChartPool
    {
        private static readonly Dictionary<InstanceId, StateChartInstance> _instances = new Dictionary<InstanceId, StateChartInstance>();
        private static IDataBinding _defaultBinding;

        /// <summary>
        /// Builds the conditions and actions of imported charts.
        /// </summary>
        public static IDataBindingFactory DataBindingFactory { get; set; }

        /// <summary>
        /// The binding the instances created from now on run their scripts with.
        /// </summary>
        public static void SetDefaultDataModel(IDataBinding binding)
        {
            _defaultBinding = binding;
        }

        /// <summary>
        /// Forgets the binding and the instances of the unloaded chapter.
        /// </summary>
        public static void ResetDefaultDataModel()
        {
            _defaultBinding = null;
            _instances.Clear();
        }

        /// <summary>
        /// Imports the chart and makes its instance, not yet started; null (with a log line) when
        /// the import fails or no default binding is set.
        /// </summary>
        public static StateChartInstance CreateStateChartFromDoc(string id, XmlDocument doc)
        {
            if (_defaultBinding == null)
            {
                GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Error, "state chart '" + id + "': no default data binding");
                return null;
            }
            StateChartTemplate template = new StateChartTemplate();
            template.Id = id;
            ScxmlImporter importer = new ScxmlImporter();
            if (!importer.ImportStateChart(doc, template, DataBindingFactory))
            {
                GameCoreLogger.Log(GameCoreLogger.CoreLogLevel.Error, "state chart '" + id + "': " + importer.LastError);
                return null;
            }
            return new StateChartInstance(template, _defaultBinding, new DataInstanceId<string>(id));
        }

        /// <summary>
        /// Registers the instance under the id, replacing one of the same id; null is left out.
        /// </summary>
        public static void AddInstance(DataInstanceId<string> id, StateChartInstance instance)
        {
            if (instance != null)
            {
                _instances[id] = instance;
            }
        }

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public static StateChartInstance GetInstance(string id)
        {
            StateChartInstance instance;
            _instances.TryGetValue(new DataInstanceId<string>(id), out instance);
            return instance;
        }

        public static int GetNumInstances()
        {
            return _instances.Count;
        }

        internal static void Clear()
        {
            _instances.Clear();
        }
    }
}
