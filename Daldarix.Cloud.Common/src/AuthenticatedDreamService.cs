/*
 * Base for Dream services that grant Internal access only when AuthenticatedServiceProxy accepts
 * the request, and that set the context user to the header's username on every call, or to an
 * empty name when the request fails the check.
 */
using System.Security.Principal;

using MindTouch.Dream;

using Daldarix.Cloud.Common.Membership;

namespace Daldarix.Cloud.Common
{
    public abstract class AuthenticatedDreamService : DreamService
    {
        #region DreamService Overrides

        public sealed override DreamAccess DetermineAccess(DreamContext context, DreamMessage request)
        {
            string username;
            var access = AuthenticatedServiceProxy.IsValidRequest(request, out username) ? DreamAccess.Internal : DreamAccess.Public;
            context.User = new DreamPrincipal(new DreamIdentity(username));

            return access;
        }

        #endregion
    }
}
