/*
 * Start parameters for a plain ThreadStart delegate. The context is still promoted and filled on
 * the new thread, but the delegate is not given it.
 */
using System.Threading;

namespace Daldarix.ObjectPanarchy.Panarchy.Threads
{
    public class LegacyThreadStartParameters : BaseThreadStartParameters
    {
        private ThreadStart threadStart;

        public LegacyThreadStartParameters(ThreadStart threadStart)
        {
            this.threadStart = threadStart;
        }

        public ThreadStart ThreadStart
        {
            get { return threadStart; }
            set { threadStart = value; }
        }

        internal override void Start(IHierarchicalContext context)
        {
            threadStart();
        }
    }
}
