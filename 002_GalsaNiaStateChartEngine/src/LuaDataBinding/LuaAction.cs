namespace GalsaNia.StateChart.Engine.LuaDataBinding
{
    /// <summary>
    /// A Lua chunk run as an action; Id names the element it came from ("script", "assign" ...).
    /// </summary>
    public class LuaAction : IAction
    {
        public LuaAction(string id, string script)
        {
            Id = id;
            Script = script;
        }

        public string Id { get; private set; }
        public string Script { get; private set; }

        public string GetIdentifierString()
        {
            return Id;
        }

        public string ExportToString()
        {
            return Script;
        }
    }
}
