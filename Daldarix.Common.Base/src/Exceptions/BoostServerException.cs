/*
 * A RendererException that also records a machine name, IP address and user name. GetObjectData
 * writes these three values to SerializationInfo, and the serialization constructor reads them
 * back under the same keys.
 */
using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Base.Exceptions
{
    [Serializable]
    public class BoostServerException : RendererException
    {
        public string MachineName { get; }
        public string IpAddress { get; }
        public string UserName { get; }

        public BoostServerException(RendererErrorCodeEnum enumCode) : base(enumCode) { }

        public BoostServerException(RendererErrorCodeEnum enumCode, string message) : base(enumCode, message) { }

        /// <summary>
        /// Passes a null message to the full constructor, so the base is built through its
        /// code-and-message constructor.
        /// </summary>
        public BoostServerException(RendererErrorCodeEnum enumCode, string machineName, string ipAddress, string userName)
            : this(enumCode, null, machineName, ipAddress, userName)
        { }

        public BoostServerException(RendererErrorCodeEnum enumCode, string message, string machineName, string ipAddress,
            string userName) : base(enumCode, message)
        {
            MachineName = machineName;
            IpAddress = ipAddress;
            UserName = userName;
        }

        protected BoostServerException(SerializationInfo serializationInfo,
                                       StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // These keys must match the ones GetObjectData adds; a missing key makes
            // deserialization throw a SerializationException.
            MachineName = serializationInfo.GetString("MachineName");
            IpAddress = serializationInfo.GetString("IpAddress");
            UserName = serializationInfo.GetString("UserName");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MachineName", MachineName);
            info.AddValue("IpAddress", IpAddress);
            info.AddValue("UserName", UserName);

            // The base adds its own fields to the same SerializationInfo after these three values.
            base.GetObjectData(info, context);
        }
    }
}
