/*
 * Maps each kind of executable element to a LuaAction whose identifier is the element name and
 * whose text is the Lua to run. createCondition wraps the expression as it is, and
 * createActionFromScript tags plain script text as "script".
 */
using System.Xml;

namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// Makes Lua conditions and actions. &lt;assign location expr&gt; and &lt;log expr&gt; become Lua
    /// statements; any other element runs its text as a chunk.
    /// </summary>
    public class LuaBindingFactory : IDataBindingFactory
    {
        public ICondition createCondition(string condition)
        {
            return new LuaCondition(condition);
        }

        public IAction createActionFromScript(string script)
        {
            return new LuaAction("script", script);
        }

        public IAction createActionFromXml(XmlNode parentNode)
        {
            var element = parentNode as XmlElement;
            if (element == null)
            {
                // A node that is not an element keeps its own name and its text.
                return new LuaAction(parentNode.LocalName, parentNode.InnerText);
            }
            switch (element.LocalName)
            {
                case "assign":
                    // The expr attribute wins over the trimmed element text: location "_state.x"
                    // with expr "1" becomes "_state.x = 1".
                    var expr = element.HasAttribute("expr") ? element.GetAttribute("expr") : element.InnerText.Trim();
                    return new LuaAction("assign", element.GetAttribute("location") + " = " + expr);
                case "log":
                    // print goes through the interpreter's DebugPrint, which LuaBinding sends to
                    // the process output.
                    return new LuaAction("log", "print(" + element.GetAttribute("expr") + ")");
                default:
                    return new LuaAction(element.LocalName, element.InnerText);
            }
        }
    }
}
