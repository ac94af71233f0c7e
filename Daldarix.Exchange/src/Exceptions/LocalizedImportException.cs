using System;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Exceptions
{
    /// <summary>
    /// An import failure that carries a message for the user besides the technical one. It is
    /// serializable so that a remote importer can send it back as fault detail.
    /// </summary>
    [Serializable]
    public class LocalizedImportException : Exception
    {
        public LocalizedImportException(string message, string localizedMessage)
            : base(message)
        {
            this.LocalizedMessage = localizedMessage;
        }

        protected LocalizedImportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.LocalizedMessage = info.GetString("LocalizedMessage");
        }

        public string LocalizedMessage { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("LocalizedMessage", this.LocalizedMessage);
        }
    }
}
