namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// A Lua expression used as a transition guard.
    /// </summary>
    public class LuaCondition : ICondition
    {
        public LuaCondition(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; private set; }

        public string GetIdentifierString()
        {
            return "lua";
        }

        public string ExportToString()
        {
            return Expression;
        }
    }
}
