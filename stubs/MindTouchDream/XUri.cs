// Stand-in for MindTouch Dream: an absolute URI that grows by path segments.
using System;

namespace MindTouch.Dream
{
    public class XUri
    {
        private readonly string uri;

        public XUri(string uri)
        {
            this.uri = new Uri(uri).ToString().TrimEnd('/');
        }

        internal XUri At(string segment)
        {
            return new XUri(uri + "/" + Uri.EscapeDataString(segment));
        }

        public override string ToString()
        {
            return uri;
        }
    }
}
