// Stand-in for MindTouch Dream (MindTouch.Tasking): a Result that carries a value.
using System;

namespace MindTouch.Tasking
{
    public class Result<T> : Result
    {
        private T value;

        public Result()
        {
        }

        public Result<T> WhenDone(Action<T> success, Action<Exception> error)
        {
            base.WhenDone(() => success(value), error);
            return this;
        }

        public void Return(T result)
        {
            value = result;
            Finish(null);
        }

        public T Wait()
        {
            Block();
            if (Exception != null)
            {
                throw Exception;
            }
            return value;
        }
    }
}
