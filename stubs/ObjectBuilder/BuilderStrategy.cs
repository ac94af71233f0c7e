// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: base of the strategies; hands the build on to the next one.
using System;
using System.Diagnostics;

namespace Microsoft.Practices.ObjectBuilder
{
    public abstract class BuilderStrategy : IBuilderStrategy
    {
        /// <summary>
        /// Passes the build to the next strategy; the last one returns the object as it is.
        /// </summary>
        public virtual object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            IBuilderStrategy next = context.GetNextInChain(this);
            if (next != null)
                return next.BuildUp(context, typeToBuild, existing, idToBuild);
            return existing;
        }

        protected void TraceBuildUp(IBuilderContext context, Type typeBeingBuilt, string id, string format, params object[] args)
        {
            string message = args.Length > 0 ? string.Format(format, args) : format;
            Trace.WriteLine(string.Format("{0}: {1} ({2}) {3}", GetType().Name, typeBeingBuilt.Name, id, message));
        }
    }
}
