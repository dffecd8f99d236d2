/*
 * Holds a name paired with an expression string; as a struct, it is copied whenever it is
 * assigned.
 */
namespace GalsaNia.StateChart.Engine
{
    public struct Parameter
    {
        public string Name;
        public string Expression;

    }
}
