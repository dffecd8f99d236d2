using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Scripting.Lua
{
    /// <summary>
    /// Resolves the function names a script calls against the exported function table: a call
    /// written in another case, such as hasGlobalFlag(...), is rewritten to the exported name.
    /// </summary>
    public class LuaPreprocessor : IScriptPreprocessor
    {
        private static readonly Regex Call = new Regex(@"(?<![\w.:])([A-Za-z_]\w*)(\s*\()");
        private readonly Dictionary<string, string> _functions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LuaPreprocessor()
        {
            foreach (MethodInfo method in typeof(AbstractExportedFunctions).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                _functions[method.Name] = method.Name;
            }
        }

        public string Process(string script, string callerId)
        {
            return Call.Replace(script, match =>
            {
                string name;
                return _functions.TryGetValue(match.Groups[1].Value, out name)
                    ? name + match.Groups[2].Value
                    : match.Value;
            });
        }
    }
}
