using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace HttpUtils
{
    public class HttpContentParser
    {
        #region constructors

        public HttpContentParser(Stream stream)
        {
            Parse(stream, Encoding.UTF8);
        }

        public HttpContentParser(Stream stream, Encoding encoding)
        {
            Parse(stream, encoding);
        }

        #endregion

        #region public properties

        public IDictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public bool Success { get; private set; }

        #endregion


        #region private methods

        private void Parse(Stream stream, Encoding encoding)
        {
            Success = false;

            // Read all stream into a byte array
            var data = Misc.ToByteArray(stream);

            // Decode array to encoding type
            var decodedString = encoding.GetString(data);

            // Examples
            // - name=value
            // - name1=value1&name2=value2&name3=value3

            var name = string.Empty;
            var value = string.Empty;
            var nameFinished = false;
            int token = 0;

            // Iterate over the decoded content
            foreach (char character in decodedString)
            {
                // check for end of name
                if (character == '=')
                {
                    nameFinished = true;
                }
                // check for end of name/value pair
                else if (character == '&')
                {
                    nameFinished = false;

                    // Add name/value pair to dictionary
                    AddParameter(name, value);

                    // Reset buffers for next name/value pair
                    name = string.Empty;
                    value = string.Empty;
                }
                // continue building name
                else if (!nameFinished)
                {
                    name += character;
                }
                // continue building value
                else
                {
                    value += character;
                }

                token++;

                // last pair processed, send to dictionary
                if (token == decodedString.Length)
                {
                    AddParameter(name, value);
                    break;
                }
            }

            // Check sucess
            if (Parameters.Count != 0)
            {
                Success = true;
            }
        }

        private void AddParameter(string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(value))
            {
                Parameters[WebUtility.UrlDecode(name.Trim())] = WebUtility.UrlDecode(value.Trim());
            }
        }

        #endregion
    }
}
