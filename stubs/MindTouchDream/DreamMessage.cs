// Stand-in for MindTouch Dream: a request or response, its status, headers and body held in memory.
using System.IO;
using System.Text;
using System.Xml;
using MindTouch.Xml;

namespace MindTouch.Dream
{
    public class DreamMessage
    {
        private readonly byte[] body;
        private Stream stream;

        internal DreamMessage(DreamStatus status, DreamHeaders headers, string contentType, byte[] body)
        {
            Status = status;
            Headers = headers ?? new DreamHeaders();
            ContentType = contentType;
            this.body = body ?? new byte[0];
        }

        public DreamStatus Status { get; }

        public DreamHeaders Headers { get; }

        internal string ContentType { get; }

        public bool IsSuccessful
        {
            get { return (int)Status >= 200 && (int)Status < 300; }
        }

        public bool HasDocument
        {
            get { return ParseDocument() != null; }
        }

        public long ContentLength
        {
            get { return body.Length; }
        }

        public static DreamMessage Ok()
        {
            return new DreamMessage(DreamStatus.Ok, null, null, null);
        }

        public static DreamMessage Ok(XDoc doc)
        {
            if (doc == null || doc.IsEmpty)
            {
                return Ok();
            }
            return new DreamMessage(DreamStatus.Ok, null, MimeType.XML.ToString(), Encoding.UTF8.GetBytes(doc.ToXml(false)));
        }

        public static DreamMessage Ok(MimeType mime, string text)
        {
            return new DreamMessage(DreamStatus.Ok, null, mime.ToString(), Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public static DreamMessage NotModified()
        {
            return new DreamMessage(DreamStatus.NotModified, null, null, null);
        }

        public static DreamMessage NotFound(string reason)
        {
            return new DreamMessage(DreamStatus.NotFound, null, MimeType.TEXT.ToString(), Encoding.UTF8.GetBytes(reason ?? string.Empty));
        }

        public static DreamMessage InternalError()
        {
            return new DreamMessage(DreamStatus.InternalError, null, null, null);
        }

        /// <summary>
        /// The body is always labelled application/octet-stream here, whereas Dream's FromFile
        /// picks the content type from the file extension.
        /// </summary>
        public static DreamMessage FromFile(string path)
        {
            return new DreamMessage(DreamStatus.Ok, null, MimeType.BINARY.ToString(), File.ReadAllBytes(path));
        }

        public XDoc ToDocument()
        {
            var document = ParseDocument();
            return document == null ? new XDoc((XDoc)null) : new XDoc(document);
        }

        public byte[] ToBytes()
        {
            return body;
        }

        public Stream ToStream()
        {
            return stream ?? (stream = new MemoryStream(body, false));
        }

        public void Close()
        {
            stream?.Dispose();
        }

        private XmlDocument ParseDocument()
        {
            if (body.Length == 0 || ContentType == null || !ContentType.Contains("xml"))
            {
                return null;
            }
            try
            {
                var document = new XmlDocument();
                using (var reader = new MemoryStream(body, false))
                {
                    document.Load(reader);
                }
                return document;
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
