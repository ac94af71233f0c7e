/*
 * Reports a failed object build as a remoting exception that can carry the objects already built
 * before the failure, so a caller can still reach them. The wrapping constructors append the inner
 * exception's message to their own, and wrapping another BuildFailedException keeps its orphaned
 * objects.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
	using System;
	using System.Runtime.Remoting;
	using System.Runtime.Serialization;

	[Serializable]
	public class BuildFailedException : RemotingException
    {
        /// <summary>
        /// Stays null when the exception is built from a message alone or through the serialization
        /// constructor.
        /// </summary>
        private readonly object[] orphaned;

        public BuildFailedException(string message) : base(message) {}

        public BuildFailedException(string message, Exception innerException) : base(CombineMessages(message, innerException), innerException)
        {
            if (innerException is BuildFailedException exception)
            {
                orphaned = exception.orphaned;
            }
        }

        public BuildFailedException(string message, Exception innerException, object[] failedButBuilt): base(CombineMessages(message, innerException), innerException)
        {
            orphaned = failedButBuilt;
        }

        protected BuildFailedException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        public static string CombineMessages(string message, Exception inner)
        {
            // Example: message "A" with an inner message "B" gives "A\nB"; a null inner leaves the
            // message unchanged.
            return inner == null ? message : string.Format("{0}\n{1}", message, inner.Message);
        }

        public object[] Orphaned
        {
            get
            {
                return orphaned;
            }
        }
    }

}
