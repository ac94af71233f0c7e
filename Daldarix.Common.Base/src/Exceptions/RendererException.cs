using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Base.Exceptions
{
    /// <summary>
    /// Error raised by a renderer; ErrorCode tells the failure apart, Message carries the
    /// renderer's text where there is one.
    /// </summary>
    [Serializable]
    public class RendererException : Exception
    {
        public RendererErrorCodeEnum ErrorCode { get; }

        /// <summary>
        /// A message without a code counts as Other.
        /// </summary>
        public RendererException(string message) : this(RendererErrorCodeEnum.Other, message) { }

        /// <summary>
        /// A raw result code from a renderer; a code that is not a known error becomes Other.
        /// </summary>
        public RendererException(int errorCode)
            : this(Enum.IsDefined(typeof(RendererErrorCodeEnum), errorCode) ? (RendererErrorCodeEnum)errorCode : RendererErrorCodeEnum.Other)
        { }

        public RendererException(RendererErrorCodeEnum errorCode) : this(errorCode, null) { }

        /// <summary>
        /// Without a message the name of the code is the message.
        /// </summary>
        public RendererException(RendererErrorCodeEnum errorCode, string message)
            : base(message ?? errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        protected RendererException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            ErrorCode = (RendererErrorCodeEnum)serializationInfo.GetInt32("ErrorCode");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ErrorCode", (int)ErrorCode);

            base.GetObjectData(info, context);
        }
    }
}
