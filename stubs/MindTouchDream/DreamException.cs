// Stand-in for MindTouch Dream: a request that did not succeed.
using System;

namespace MindTouch.Dream
{
    public class DreamException : Exception
    {
        public DreamException(string message)
            : base(message)
        {
        }
    }
}
