// Stand-in for MindTouch Dream: the context of one request.
using System;
using System.Security.Principal;

namespace MindTouch.Dream
{
    public class DreamContext
    {
        [ThreadStatic]
        private static DreamContext current;

        /// <summary>
        /// The context of the request this thread serves.
        /// </summary>
        public static DreamContext Current
        {
            get { return current; }
            internal set { current = value; }
        }

        public DreamMessage Request { get; internal set; }

        public IPrincipal User { get; set; }
    }
}
