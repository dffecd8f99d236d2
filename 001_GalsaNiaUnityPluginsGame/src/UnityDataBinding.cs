/*
 * Wraps another IDataBinding and forwards each member to it. Script execution, condition
 * evaluation and action execution are guarded: if the wrapped call throws, the exception is logged
 * to the Unity console as a warning plus the exception, and the caller gets null, false or nothing
 * instead. Switching projects goes through SetProject, which needs a wrapped binding that accepts
 * Stop before the new project is set. FromXml and ToXml are empty, so this wrapper neither reads
 * nor writes any XML.
 */
using System;
using GalsaNia.StateChart.Engine;
using System.Xml;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game
{
	class UnityDataBinding : IDataBinding
	{
		private IDataBinding _impl;
		private string projectName;

		public UnityDataBinding(IDataBinding impl)
		{
			_impl = impl;
		}
		#region IDataBinding implementation
		public void FromXml (XmlNode databinding)
		{
		}
		public void ToXml (XmlElement databinding)
		{
		}
		/// <summary>
		/// Switching projects stops the wrapped binding first; the name is passed on to it.
		/// </summary>
		public void SetProject (string projectName) {
           // The first call finds projectName still null, so it skips Stop; later calls stop even
           // when the name does not change.
           if (this.projectName != null) {
              Stop();
           }
           this.projectName = projectName;
           _impl.SetProject(projectName);
        }
        public bool Start()
        {
           return _impl.Start();
        }
        public void Stop () {
           _impl.Stop();
        }
        public object[] ExecuteScript (string script, object eventdata, InstanceId instanceId)
        {
			try {
				return _impl.ExecuteScript(script, eventdata, instanceId);
			} catch (Exception ex) {
				Debug.LogWarning("Unable to exeucte Script '"+script+"'");
				Debug.LogException(ex);
			}
			// Reached only when the wrapped call threw, so callers get null both for a failed
			// script and for a script that returned null.
			return null;
		}
		public bool EvaluateCondition (ICondition condition, object _eventdata, InstanceId instanceId) {
			try {
				return _impl.EvaluateCondition(condition, _eventdata, instanceId);
			} catch (Exception ex) {
				Debug.LogWarning("Unable to evaluate Condition '"+condition.GetIdentifierString()+"': "+condition.ExportToString());
				Debug.LogException(ex);
			}
			// A condition that throws reads as false, the same as one that evaluated to false, so
			// the caller cannot tell the two apart.
			return false;
		}
		public void ExecuteAction (IAction action, object _eventdata, InstanceId instanceId) {
			try {
				_impl.ExecuteAction(action, _eventdata, instanceId);
			} catch (Exception ex) {
				// Unlike the other guarded calls, a failed action returns nothing, so the caller
				// has no sign of the failure beyond the log.
				Debug.LogWarning("Unable to exeucte Action '"+action.GetIdentifierString()+"': "+action.ExportToString());
				Debug.LogException(ex);
			}
		}
		public void StartInstance (InstanceId instanceId) {
			_impl.StartInstance(instanceId);
		}
		public void StopInstance (InstanceId instanceId) {
			_impl.StopInstance(instanceId);
		}
		public IScriptPreprocessor Preprocessor {
			get {
				return _impl.Preprocessor;
			}
			set {
				_impl.Preprocessor = value;
			}
		}
        public void SetStateProperties(StateProperties properties) {
           _impl.SetStateProperties(properties);
        }
        public void RemoveStateProperties()
        {
            _impl.RemoveStateProperties();
        }

        public void RegisterBindingErrorEvent(DataBindingErrorHandler handler)
        {
            _impl.RegisterBindingErrorEvent(handler);
        }

		#endregion
	}
}
