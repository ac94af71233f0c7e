/*
 * Carries a user name between internal services on top of the signed request check. The sending
 * side puts a fixed user into a header, and the signature also covers that header. The receiving
 * side accepts a request only if the signature passes and the header is non-empty.
 */
using MindTouch.Dream;

using Daldarix.Cloud.Common.Membership;

namespace Daldarix.Cloud.Common
{
    public class AuthenticatedServiceProxy
    {
        internal const string HEADER_USER_KEY = "x-bnk-custom-internal-user";
        private const string DUMMY_USER = "2DFB37B9-9438-4F47-80AE-9B8F9CED5693";

        public static bool IsValidRequest(DreamMessage request, out string username)
        {
            // check request
            if (AuthorizedServiceProxy.IsValidRequest(request))
            {
                try
                {
                    // The signature check above already covered this header's value, so a changed
                    // user name fails there before reaching this line.
                    username = request.Headers[HEADER_USER_KEY];

                    if (!string.IsNullOrEmpty(username))
                    {
						return true;
					}
                }
                catch
                {
                    // ignore and fall through to returning false.
                }
			}

            // Every failure path lands here, including an exception from the header lookup, and
            // leaves the user name empty.
            username = string.Empty;
            return false;
        }

        public static Plug GetAuthenticatedPlug(string serviceUrl)
        {
            // The signed user and the header value must be the same string, because the receiver
            // rebuilds the signature from the header.
            Plug plug = AuthorizedServiceProxy.GetAuthorizedPlug(serviceUrl, DUMMY_USER);
            plug.Headers.Add(HEADER_USER_KEY, DUMMY_USER);

            return plug;
        }
    }
}
