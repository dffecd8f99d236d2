/*
 * Runs an enumerator to its end on a thread-pool thread and lets a coroutine wait for it. The
 * constructor starts the work at once. IsComplete yields once per frame until the enumerator is
 * exhausted and IsDone is set. Values yielded by the enumerator are discarded.
 */
using System.Collections;
using System.Threading;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class ThreadOperation
    {
        private bool _isDone;

        private IEnumerator _operation;

        public bool IsDone
        {
            get { return _isDone; }
        }

        public ThreadOperation(IEnumerator operation)
        {
            _operation = operation;
            ThreadPool.QueueUserWorkItem(DoWork);
        }

        private void DoWork(object state)
        {
            while(_operation.MoveNext()) ;
            _isDone = true;
        }

        internal IEnumerator IsComplete()
        {
            while (!_isDone)
            {
                yield return null;
            }
        }
    }
}
