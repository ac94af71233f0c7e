// Stand-in for MindTouch Dream: base of a service; DreamHost calls Start and Stop and asks DetermineAccess before each feature.
using System.Collections.Generic;
using MindTouch.Tasking;
using MindTouch.Xml;

namespace MindTouch.Dream
{
    public abstract class DreamService
    {
        public XDoc Config { get; private set; }

        protected internal virtual IEnumerator<IYield> Start(XDoc config, Result result)
        {
            Config = config;
            return Finish(result);
        }

        protected internal virtual IEnumerator<IYield> Stop(Result result)
        {
            return Finish(result);
        }

        public virtual DreamAccess DetermineAccess(DreamContext context, DreamMessage request)
        {
            return DreamAccess.Public;
        }

        private static IEnumerator<IYield> Finish(Result result)
        {
            result.Return();
            yield break;
        }
    }
}
