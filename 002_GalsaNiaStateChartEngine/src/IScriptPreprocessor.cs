/*
 * Declares a hook that takes script text and a caller id and returns processed script text.
 */
namespace GalsaNia.StateChart.Engine
{
    public interface IScriptPreprocessor
    {
        string Process(string script, string callerId);
    }
}
