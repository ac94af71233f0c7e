/*
 * Defines serializable exception types for module load failures.
 * ModuleLoadExceptionHandlerException carries a nested exception alongside the usual inner one. It
 * writes that nested exception under the key "NestedException" in GetObjectData and reads it back
 * under the same key in its deserialization constructor. Its ToString joins the type, message,
 * inner text and nested text into one framed block. The other types add nothing beyond forwarding
 * their constructors to System.Exception.
 */
using System;
using System.Runtime.Serialization;

namespace b
{
    [Serializable]
    internal class Exception : System.Exception
    {
        protected Exception(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public Exception(string message, System.Exception innerException) : base(message, innerException)
        {
        }
        public Exception(string message) : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
        public ModuleLoadException(string message) : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// The placeholders are {0} for the runtime type, {1} for the message, {2} for the inner
        /// exception's text and {3} for the nested exception's text. Start and end markers frame
        /// the two exception sections.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        private System.Exception _nestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one GetObjectData writes. If the two differ, deserialization
            // throws or loses the nested exception.
            this.NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
            GC.KeepAlive(this);
        }
        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }
        public System.Exception NestedException
        {
            get { return this._nestedException; }
            set { this._nestedException = value; }
        }
        public override string ToString()
        {
            // A null inner or nested exception becomes an empty string. Its section then prints as
            // an empty pair of markers instead of throwing.
            string text = (this.InnerException != null) ? this.InnerException.ToString() : string.Empty;
            string text2 = (this.NestedException != null) ? this.NestedException.ToString() : string.Empty;
            string result = string.Format(formatString, new object[]
            {
                base.GetType(),
                (this.Message != null) ? this.Message : string.Empty,
                (text != null) ? text : string.Empty,
                (text2 != null) ? text2 : string.Empty
            });
            // GC.KeepAlive keeps this instance reachable until the formatted string has been
            // built.
            GC.KeepAlive(this);
            return result;
        }

        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Records System.Exception as the declared type, the same type the deserialization
            // constructor requests when reading the value back.
            info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
            GC.KeepAlive(this);
        }
    }

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
