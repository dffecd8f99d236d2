using System;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// The failing script text and the error it raised.
    /// </summary>
    public class DataBindingErrorEventArgs : EventArgs
    {
        public DataBindingErrorEventArgs(string script, Exception exception)
        {
            Script = script;
            Exception = exception;
        }

        public string Script { get; private set; }
        public Exception Exception { get; private set; }

        public string Message
        {
            get { return Exception == null ? null : Exception.Message; }
        }
    }
}
