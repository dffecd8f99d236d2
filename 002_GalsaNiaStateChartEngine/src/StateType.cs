/*
 * Lists the kinds of state, each with an explicit integer value from zero through five.
 */
namespace GalsaNia.StateChart.Engine
{
    public enum StateType
    {
        DEFAULT = 0,
        PARALLEL = 1,
        FINAL = 2,
        DEEP_HISTORY = 3,
        SHALLOW_HISTORY = 4,
        INITIAL = 5
    }
}
