using System.Xml;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// Runs a chart's scripts, conditions and actions in one script dialect; shared by all
    /// instances, which identify themselves by their InstanceId.
    /// </summary>
    public interface IDataBinding
    {
        void FromXml(XmlNode databinding);
        void ToXml(XmlElement databinding);
        /// <summary>
        /// Names the project whose private script files may be imported.
        /// </summary>
        void SetProject(string projectName);
        bool Start();
        void Stop();
        object[] ExecuteScript(string script, object eventdata, InstanceId instanceId);
        bool EvaluateCondition(ICondition condition, object eventdata, InstanceId instanceId);
        void ExecuteAction(IAction action, object eventdata, InstanceId instanceId);
        void StartInstance(InstanceId instanceId);
        void StopInstance(InstanceId instanceId);
        IScriptPreprocessor Preprocessor { get; set; }
        /// <summary>
        /// Exposes the properties to scripts until RemoveStateProperties is called.
        /// </summary>
        void SetStateProperties(StateProperties properties);
        void RemoveStateProperties();
        void RegisterBindingErrorEvent(DataBindingErrorHandler handler);
    }
}
