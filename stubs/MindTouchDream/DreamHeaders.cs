// Stand-in for MindTouch Dream: message headers, names compared without case.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MindTouch.Dream
{
    public class DreamHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public DreamHeaders()
        {
        }

        internal DreamHeaders(DreamHeaders headers)
        {
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    Add(header.Key, header.Value);
                }
            }
        }

        public string this[string name]
        {
            get { return headers.TryGetValue(name, out var value) ? value : null; }
        }

        public string Host
        {
            get { return this["Host"]; }
        }

        /// <summary>
        /// The addresses the request came from, as the host saw them; not taken from the request's headers.
        /// </summary>
        public string[] DreamClientIP { get; set; }

        public void Add(string name, string value)
        {
            headers[name] = value;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
