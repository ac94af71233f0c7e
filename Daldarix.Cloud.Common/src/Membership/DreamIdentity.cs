/*
 * Wraps a request's user name as an identity whose authentication type is fixed and whose
 * authenticated state depends only on the name.
 */
using System.Security.Principal;

namespace Daldarix.Cloud.Common.Membership
{
    /// <summary>
    /// The user named in an authenticated request.
    /// </summary>
    public class DreamIdentity : IIdentity
    {
        public DreamIdentity(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string AuthenticationType
        {
            get { return "Internal"; }
        }

        public bool IsAuthenticated
        {
            // A null or empty name reports not authenticated, whatever the authentication type.
            get { return !string.IsNullOrEmpty(Name); }
        }
    }
}
