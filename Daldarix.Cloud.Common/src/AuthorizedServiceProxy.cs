/*
 * Signs and checks calls between internal services with an HMAC-SHA256 over a UTC date string and
 * the user header, using a random per-machine key kept in a file. GetAuthorizedPlug sends the
 * header as "date|signature". IsValidRequest recomputes the signature from that date text and the
 * request's user header. It also requires the date to fall within 24 hours of now.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using MindTouch.Dream;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.PathSettings;

namespace Daldarix.Cloud.Common
{
    public abstract class AuthorizedServiceProxy
    {
        private static ILog log = LogManager.GetLogger();
        private const string HEADER_AUTH_KEY = "x-bnk-custom-internal-auth";
        /// <summary>
        /// Lazy, so the key file is read or created only on the first signing and then reused for
        /// the life of the process.
        /// </summary>
        private static readonly Lazy<byte[]> key = new Lazy<byte[]>(ReadKey);

        public static bool IsValidRequest(DreamMessage request)
        {
            string authentication = request.Headers[HEADER_AUTH_KEY];

            if (!string.IsNullOrEmpty(authentication) && !string.IsNullOrEmpty(authentication))
            {
                DateTime dateTime;
                // Allows 24 hours either side of now: a date signed 25 hours ago fails even with a
                // correct signature.
                DateTime yesterday = DateTime.UtcNow - TimeSpan.FromHours(24);
                DateTime tomorrow = DateTime.UtcNow + TimeSpan.FromHours(24);
                // "date|signature", the signature covering the date and the user header.
                string[] parts = authentication.Split('|');

                // The signature is compared on the raw date text before parsing, so the sender's
                // exact string must arrive unchanged. An extra '|' gives more than two parts and
                // fails.
                if (parts.Length == 2 && parts[1] == Sign(parts[0], request.Headers[AuthenticatedServiceProxy.HEADER_USER_KEY]) &&
                    DateTime.TryParse(parts[0],
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal, out dateTime) &&
                    dateTime > yesterday && dateTime < tomorrow)
                {
                    return true;
                }

                log.ErrorFormat("This request failed the signature or DateTime check in Authorized Proxy. ClientDate: {0}. Full request {1}", authentication, request.ToDocument().ToPrettyString());

                return false;
            }

            return false;
        }

        public static Plug GetAuthorizedPlug(string serviceUrl, string user = null)
        {
            // Formatted in the invariant culture so the receiver's TryParse reads back the same
            // instant; this text, not the DateTime, is what gets signed.
            String date = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);

            DreamHeaders dreamHeaders = new DreamHeaders();
            dreamHeaders.Add(HEADER_AUTH_KEY, date + "|" + Sign(date, user));

            Plug plug = new Plug(
                new XUri(serviceUrl),
                TimeSpan.FromMilliseconds(5000),
                dreamHeaders,
                null,
                null,
                null,
                null,
                2
                );

            return plug;
        }

        private static string Sign(string date, string user)
        {
            using (var hmac = new HMACSHA256(key.Value))
            {
                // A null user and an empty user both sign the text "date|", so the two give the
                // same signature.
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(date + "|" + user)));
            }
        }

        /// <summary>
        /// The key shared by the processes of this machine, kept in the program-data folder and made
        /// at random on first use.
        /// </summary>
        private static byte[] ReadKey()
        {
            string path = Path.Combine(FolderPaths.ProgramDataViz, "InternalAuth.key");
            if (!File.Exists(path))
            {
                byte[] newKey = new byte[32];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(newKey);
                }
                Directory.CreateDirectory(FolderPaths.ProgramDataViz);
                // The key is written under a unique temporary name and then moved, so the final
                // path appears only once fully written.
                string temp = path + "." + Guid.NewGuid().ToString("N");
                File.WriteAllBytes(temp, newKey);
                try
                {
                    File.Move(temp, path);
                }
                catch (IOException)
                {
                    // Another process made it first.
                    File.Delete(temp);
                }
            }
            // Reads the file back even after creating it, so a process that lost the race uses the
            // key the other process wrote.
            return File.ReadAllBytes(path);
        }
    }
}
