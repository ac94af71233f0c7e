/*
 * Base for Dream services that grant Internal access to requests passing the
 * AuthorizedServiceProxy header check and Public access to all others.
 */
using MindTouch.Dream;

namespace Daldarix.Cloud.Common
{
    public abstract class AuthorizedDreamService : DreamService
    {
        #region DreamService Overrides

        public sealed override DreamAccess DetermineAccess(DreamContext context, DreamMessage request)
        {
            return AuthorizedServiceProxy.IsValidRequest(request) ? DreamAccess.Internal : DreamAccess.Public;
        }

        #endregion
    }
}
