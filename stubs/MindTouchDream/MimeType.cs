// Stand-in for MindTouch Dream: the content types the callers name.
namespace MindTouch.Dream
{
    /// <summary>
    /// Only three fixed types here; Dream's MimeType also parses and compares any content type.
    /// </summary>
    public class MimeType
    {
        public static readonly MimeType XML = new MimeType("application/xml");
        public static readonly MimeType TEXT = new MimeType("text/plain");
        internal static readonly MimeType BINARY = new MimeType("application/octet-stream");

        private readonly string text;

        private MimeType(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }
}
