using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Scripting
{
    /// <summary>
    /// Identifies a state chart instance by a key of the game's data, such as an asset id.
    /// </summary>
    public class DataInstanceId<T> : InstanceId
    {
        private readonly T _key;

        public DataInstanceId(T key)
        {
            _key = key;
        }

        public override object Value
        {
            get { return _key; }
        }
    }
}
