/*
 * Start parameters whose delegate receives only the promoted context.
 */
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.ObjectPanarchy.Panarchy.Threads
{
    public class ThreadStartParameters : BaseThreadStartParameters
    {
        /// <summary>
        /// Readonly, unlike the delegates in the other start parameter classes, so it is fixed at
        /// construction.
        /// </summary>
        private readonly ContextThreadStart contextThreadStart;

        internal override void Start(IHierarchicalContext context)
        {
            contextThreadStart(context);
        }

        public ThreadStartParameters(ContextThreadStart contextThreadStart)
        {
            this.contextThreadStart = contextThreadStart;
        }
    }
}
