/*
 * Reports a project version that does not match, and carries that version as a float.
 */
using Daldarix.Common.Base.Types;
using System;
using System.Runtime.Serialization;

namespace Daldarix.Common.Project.Project
{
    [Serializable]
    public class ProjectIncorrectVersionException : MinorApplicationException
    {
        public float Version
        {
            get;
        }

        public ProjectIncorrectVersionException( float version)
        {
            this.Version = version;
        }

        /// <summary>
        /// This deserialization constructor expects a float entry named Version in the serialized
        /// data.
        /// </summary>
        protected ProjectIncorrectVersionException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
            this.Version = (float)serializationInfo.GetValue("Version", typeof(float));
        }
    }
}
