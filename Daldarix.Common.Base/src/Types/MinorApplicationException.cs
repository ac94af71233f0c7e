/*
 * Exception type derived from ApplicationException that adds no members. Each constructor,
 * including the serialization one, forwards its arguments to the matching base constructor.
 */
using System;

namespace Daldarix.Common.Base.Types
{
    [Serializable()]
	public class MinorApplicationException : ApplicationException 
	{
		public MinorApplicationException() :  base() {}
		public MinorApplicationException(string message) : base (message){}
		public MinorApplicationException (string message, Exception innerException) : base (message, innerException){}

		protected MinorApplicationException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
		{}
	}
}
