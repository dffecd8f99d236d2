using System;
using System.Threading;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// Identifies a running chart instance. Two ids are equal when they have the same type and
    /// Value; subclasses override Value to carry their own key.
    /// </summary>
    public class InstanceId
    {
        private static int _counter;
        private readonly int _number;

        public InstanceId()
        {
            _number = Interlocked.Increment(ref _counter);
        }

        /// <summary>
        /// The key that identity and ToString are based on; a running number by default.
        /// </summary>
        public virtual object Value
        {
            get { return _number; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as InstanceId;
            return other != null && other.GetType() == GetType() && Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            var value = Value;
            return value == null ? 0 : value.GetHashCode();
        }

        public override string ToString()
        {
            return Convert.ToString(Value);
        }
    }
}
