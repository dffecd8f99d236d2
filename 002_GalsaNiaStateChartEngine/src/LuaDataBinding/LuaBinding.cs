/*
 * Executes chart scripts, conditions and actions in a single MoonSharp interpreter that Start
 * creates on demand and that Stop or a project change discards. Every run passes through Process,
 * which applies optional preprocessing keyed by instance or project, and then through Run. Run
 * compiles the text once into a cached chunk, sets fresh _event and _state tables, calls the chunk
 * and copies _state back into the current StateProperties. Values cross into Lua through ToLua,
 * which falls back to user data for types it cannot convert. The exported-functions object is
 * installed when the interpreter is built, so all scripts share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// Runs scripts in one MoonSharp interpreter. Every public method of the exported-functions
    /// object is a Lua global of the same name; scripts see the event as _event (name, data) and
    /// the state properties as _state. Errors reach the registered handler and are rethrown.
    /// </summary>
    public class LuaBinding : IDataBinding
    {
        /// <summary>
        /// Name of the Lua global that holds the exported object; the generated wrapper functions
        /// call through it.
        /// </summary>
        private const string ExportedGlobal = "__exported";

        private readonly object _exportedFunctions;
        /// <summary>
        /// Filled by StartInstance and emptied by StopInstance; InstanceId equality makes a
        /// repeated id count only once.
        /// </summary>
        private readonly HashSet<InstanceId> _instances = new HashSet<InstanceId>();
        /// <summary>
        /// Compiled chunks keyed by the exact code text. They belong to the current interpreter
        /// only, which is why Stop clears them.
        /// </summary>
        private readonly Dictionary<string, DynValue> _chunks = new Dictionary<string, DynValue>();
        private Script _script;
        private StateProperties _properties;
        private event DataBindingErrorHandler _bindingError;

        public LuaBinding() : this(null)
        {
        }

        public LuaBinding(object exportedFunctions)
        {
            _exportedFunctions = exportedFunctions;
        }

        public IScriptPreprocessor Preprocessor { get; set; }

        public string ProjectName { get; private set; }

        /// <summary>
        /// Folder that `require` searches: first its subfolder named after the project, then the
        /// folder itself. Null keeps MoonSharp's default search.
        /// </summary>
        public string ScriptFolder { get; set; }

        public void FromXml(XmlNode databinding)
        {
        }

        public void ToXml(XmlElement databinding)
        {
        }

        /// <summary>
        /// Switching to another project restarts the interpreter on the next script.
        /// </summary>
        public void SetProject(string projectName)
        {
            // Setting the first project, or the same one again, keeps the interpreter. Only a real
            // change drops it, so the new project's module paths apply when Start runs again.
            if (ProjectName != null && ProjectName != projectName)
            {
                Stop();
            }
            ProjectName = projectName;
        }

        public bool Start()
        {
            // A running interpreter is kept, so globals a script stored there survive between
            // runs.
            if (_script != null)
            {
                return true;
            }
            var script = new Script(CoreModules.Preset_Default);
            // <log> runs print: its text goes to the process output (MoonSharp's default under the engine drops it).
            script.Options.DebugPrint = s => Console.WriteLine(s);
            if (ScriptFolder != null)
            {
                var paths = new List<string>();
                // Example: ScriptFolder "scripts" and project "Demo" give the search paths
                // scripts/Demo/?.lua and then scripts/?.lua, so require "util" prefers the
                // project's own file. The LUA_PATH global is ignored.
                if (!string.IsNullOrEmpty(ProjectName))
                {
                    paths.Add(Path.Combine(Path.Combine(ScriptFolder, ProjectName), "?.lua"));
                }
                paths.Add(Path.Combine(ScriptFolder, "?.lua"));
                script.Options.ScriptLoader = new FileSystemScriptLoader { ModulePaths = paths.ToArray(), IgnoreLuaPathGlobal = true };
            }
            if (_exportedFunctions != null)
            {
                RegisterExportedFunctions(script);
            }
            _script = script;
            return true;
        }

        public void Stop()
        {
            // Dropping the interpreter loses every global a script set; the next Run builds a new
            // interpreter through Start.
            _script = null;
            _chunks.Clear();
        }

        public object[] ExecuteScript(string script, object eventdata, InstanceId instanceId)
        {
            var result = Run(Process(script, instanceId), eventdata);
            // A multi-value return such as return 1, "a" becomes a two-element array; Lua numbers
            // come back as double.
            if (result.Type == DataType.Tuple)
            {
                return result.Tuple.Select(v => v.ToObject()).ToArray();
            }
            // A chunk with no return value gives an empty array rather than null.
            if (result.IsVoid())
            {
                return new object[0];
            }
            return new[] { result.ToObject() };
        }

        public bool EvaluateCondition(ICondition condition, object eventdata, InstanceId instanceId)
        {
            var expression = Process(condition.ExportToString(), instanceId);
            // The condition must be an expression, since "return " is put in front of it. Lua
            // truthiness applies: 0 and an empty string count as true, and only nil and false
            // count as false.
            return Run("return " + expression, eventdata).CastToBool();
        }

        public void ExecuteAction(IAction action, object eventdata, InstanceId instanceId)
        {
            var text = action.ExportToString();
            // Empty action text runs nothing, not even Start.
            if (!string.IsNullOrEmpty(text))
            {
                Run(Process(text, instanceId), eventdata);
            }
        }

        public void StartInstance(InstanceId instanceId)
        {
            _instances.Add(instanceId);
        }

        public void StopInstance(InstanceId instanceId)
        {
            _instances.Remove(instanceId);
        }

        public void SetStateProperties(StateProperties properties)
        {
            _properties = properties;
        }

        public void RemoveStateProperties()
        {
            _properties = null;
        }

        public void RegisterBindingErrorEvent(DataBindingErrorHandler handler)
        {
            _bindingError += handler;
        }

        private string Process(string script, InstanceId instanceId)
        {
            if (Preprocessor == null)
            {
                return script;
            }
            // The preprocessor gets the instance id as a string, or the project name when no
            // instance is given.
            return Preprocessor.Process(script, instanceId == null ? ProjectName : instanceId.ToString());
        }

        /// <summary>
        /// Compiles (once per text) and runs a chunk with _event and _state set; _state's values
        /// are written back to the properties afterwards.
        /// </summary>
        private DynValue Run(string code, object eventdata)
        {
            // Builds the interpreter on demand, so callers need not call Start first.
            Start();
            // Captured once, so the write-back goes to the same properties the _state table was
            // built from, even if SetStateProperties is called while the script runs.
            var properties = _properties;
            try
            {
                DynValue chunk;
                // A condition and the same text run as a script are cached separately, because the
                // "return " prefix makes their keys differ.
                if (!_chunks.TryGetValue(code, out chunk))
                {
                    chunk = _script.LoadString(code);
                    _chunks[code] = chunk;
                }
                _script.Globals["_event"] = MakeEvent(eventdata);
                var state = MakeState(properties);
                _script.Globals["_state"] = state;
                var result = _script.Call(chunk);
                if (properties != null)
                {
                    // Without properties, anything assigned to _state is discarded after the call.
                    WriteBack(state, properties);
                }
                return result;
            }
            catch (Exception ex)
            {
                var handler = _bindingError;
                if (handler != null)
                {
                    // Compile errors and runtime errors both reach the handler together with the
                    // code as it was run, then propagate unchanged to the caller.
                    handler(this, new DataBindingErrorEventArgs(code, ex));
                }
                throw;
            }
        }

        private Table MakeEvent(object eventdata)
        {
            var table = new Table(_script);
            var ev = eventdata as StateChartEvent;
            if (ev != null)
            {
                table["name"] = ev.Name;
                table["data"] = ToLua(ev.Data);
            }
            else
            {
                // Data that is not a StateChartEvent still arrives as _event.data, with
                // _event.name left nil.
                table["data"] = ToLua(eventdata);
            }
            return table;
        }

        private Table MakeState(StateProperties properties)
        {
            var table = new Table(_script);
            if (properties != null)
            {
                foreach (var pair in properties)
                {
                    table[pair.Key] = ToLua(pair.Value);
                }
            }
            return table;
        }

        private void WriteBack(Table state, StateProperties properties)
        {
            foreach (var pair in state.Pairs)
            {
                // Only string keys map to property names; an assignment such as _state[1] = x is
                // ignored.
                if (pair.Key.Type != DataType.String)
                {
                    continue;
                }
                var name = pair.Key.String;
                // A property changes only when it is new or its value differs. With count at 2 and
                // _state.count = 3, the property becomes 3.0; an unchanged value is not rewritten.
                if (!properties.HasProperty(name) || !pair.Value.Equals(ToLua(properties[name])))
                {
                    properties[name] = pair.Value.ToObject();
                }
            }
            // The names are copied first because entries are removed inside the loop. Setting
            // _state.x = nil removes property x, while properties that already hold null stay.
            foreach (var name in properties.Names.ToList())
            {
                if (state.Get(name).IsNil() && properties[name] != null)
                {
                    properties.Remove(name);
                }
            }
        }

        /// <summary>
        /// Converts a CLR value; objects of unknown types are registered as user data first.
        /// </summary>
        private DynValue ToLua(object value)
        {
            if (value == null)
            {
                return DynValue.Nil;
            }
            // A DynValue passes through as it is, with no second conversion.
            if (value is DynValue)
            {
                return (DynValue)value;
            }
            try
            {
                return DynValue.FromObject(_script, value);
            }
            catch (ScriptRuntimeException)
            {
                // Types that FromObject cannot convert are registered as user data. If no user
                // data results, the value's text is used instead.
                UserData.RegisterType(value.GetType());
                var userData = UserData.Create(value);
                return userData ?? DynValue.NewString(value.ToString());
            }
        }

        /// <summary>
        /// Makes the exported object a global and a forwarding global function for each of its
        /// public methods (those of System.Object left out).
        /// </summary>
        private void RegisterExportedFunctions(Script script)
        {
            var type = _exportedFunctions.GetType();
            UserData.RegisterType(type);
            script.Globals[ExportedGlobal] = UserData.Create(_exportedFunctions);
            // Property accessors and generic method definitions are skipped, and overloads share
            // one name, so each name gets a single wrapper. The colon call passes the object as
            // self.
            var names = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.DeclaringType != typeof(object) && !m.IsSpecialName && !m.IsGenericMethodDefinition)
                .Select(m => m.Name)
                .Distinct();
            foreach (var name in names)
            {
                // For a method Spawn, this defines function Spawn(...) return
                // __exported:Spawn(...) end.
                script.DoString("function " + name + "(...) return " + ExportedGlobal + ":" + name + "(...) end");
            }
        }
    }
}
