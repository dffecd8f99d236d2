/*
 * Groups a start state id, one string of target state ids and a Transition into a mutable struct.
 */
namespace GalsaNia.StateChart.Engine
{
    public struct TempTransition
    {
        public string StartStateId;
        public string TargetStateIds;
        public Transition t;
    }
}
