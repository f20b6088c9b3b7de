using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// The outcome of an operation that returns a value; Result is the default value unless
    /// HasResult.
    /// </summary>
    [Serializable]
    public class AsyncResult<T> : AsyncResult
    {
        private readonly T result;

        public AsyncResult(T result)
        {
            this.result = result;
        }

        public AsyncResult(Exception error)
            : base(error)
        {
        }

        public T Result => result;
    }
}
