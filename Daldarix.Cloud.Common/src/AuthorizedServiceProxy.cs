/*
 * Marks internal service-to-service calls with a UTC timestamp header, and accepts incoming
 * requests whose header parses as a date within 24 hours either side of now. GetAuthorizedPlug
 * writes the header that IsValidRequest reads, and both use the invariant culture so the text
 * round-trips.
 */
using System;
using System.Globalization;

using MindTouch.Dream;

using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Cloud.Common
{
    public abstract class AuthorizedServiceProxy
    {
        private static ILog log = LogManager.GetLogger();
        private const string HEADER_AUTH_KEY = "x-bnk-custom-internal-auth";

        public static bool IsValidRequest(DreamMessage request)
        {
            string authentication = request.Headers[HEADER_AUTH_KEY];

            if (!string.IsNullOrEmpty(authentication) && !string.IsNullOrEmpty(authentication))
            {
                DateTime dateTime;
                // Both bounds are exclusive; for example, a stamp 23 hours old passes, while one
                // 25 hours old fails and is logged.
                DateTime yesterday = DateTime.UtcNow - TimeSpan.FromHours(24);
                DateTime tomorrow = DateTime.UtcNow + TimeSpan.FromHours(24);

                // AssumeUniversal treats a stamp without a zone designator as UTC, matching the
                // UtcNow value written by GetAuthorizedPlug.
                if (DateTime.TryParse(authentication,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal, out dateTime) &&
                    dateTime > yesterday && dateTime < tomorrow)
                {
                    return true;
                }

                // The log records the raw header value and the whole request document.
                log.ErrorFormat("This request failed the DateTime check in Authorized Proxy. ClientDate: {0}. Full request {1}", authentication, request.ToDocument().ToPrettyString());

                return false;
            }

            return false;
        }

        public static Plug GetAuthorizedPlug(string serviceUrl)
        {
            String date = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);

            DreamHeaders dreamHeaders = new DreamHeaders();
            dreamHeaders.Add(HEADER_AUTH_KEY, date);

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
    }
}
