using System.Security.Principal;

namespace Daldarix.Cloud.Common.Membership
{
    /// <summary>
    /// The caller of a request; it has no roles.
    /// </summary>
    public class DreamPrincipal : IPrincipal
    {
        public DreamPrincipal(IIdentity identity)
        {
            Identity = identity;
        }

        public IIdentity Identity { get; }

        public bool IsInRole(string role)
        {
            return false;
        }
    }
}
