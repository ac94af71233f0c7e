using System;

namespace Daldarix.Common.Base.Diagnostics
{
    public static class ExceptionOperations
    {
        /// <summary>
        /// The exception itself or the first of its inner exceptions that is a T; null when none is.
        /// </summary>
        public static T FindExceptionTypeUnderRootException<T>(this Exception exception) where T : Exception
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is T found)
                    return found;
            }

            return null;
        }
    }
}
