// Stand-in for MindTouch Dream: the context of one request.
using System.Security.Principal;

namespace MindTouch.Dream
{
    public class DreamContext
    {
        public IPrincipal User { get; set; }
    }
}
