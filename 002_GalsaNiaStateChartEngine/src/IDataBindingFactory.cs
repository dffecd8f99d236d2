/*
 * Declares a factory that builds conditions from a string and actions from script text or an XML
 * node.
 */
using System.Xml;

namespace GalsaNia.StateChart.Engine
{
    public interface IDataBindingFactory
    {
        ICondition createCondition(string condition);
        IAction createActionFromScript(string script);
        IAction createActionFromXml(XmlNode parentNode);
    }
}
