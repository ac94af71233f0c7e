/*
 * Caps concurrent render jobs on the thread pool with a shared static counter; other processor
 * types are never limited. QueueProcessor counts a render job from queuing until its callback
 * returns or throws, and ProcessorThreadAvailable compares that count to the cap of 1, so one
 * pending render blocks the next.
 */
using System;
using System.Threading;

namespace Daldarix.QueueServer.Common
{
    internal static class ProcessorThreadManager
    {
        private static readonly UInt16 MaxNumberOfRenderThreads = 1;
        private static int CurrentRenderThreads = 0;

        internal static bool ProcessorThreadAvailable(ProcessorType processorType)
        {
            switch (processorType)
            {
                case ProcessorType.RenderProcessor:
                    return CurrentRenderThreads < MaxNumberOfRenderThreads;
                default:
                    return true;
            }
        }

        internal static bool QueueProcessor(ProcessorType processorType, WaitCallback callBack, object state)
        {
            switch (processorType)
            {
                case ProcessorType.RenderProcessor:
                    // The counter is raised before queuing and lowered once the callback has finished.
                    Interlocked.Increment(ref CurrentRenderThreads);
                    // Captured in a local because callBack is reassigned just below; a lambda that
                    // called callBack itself would call itself forever.
                    WaitCallback renderCallBack = callBack;
                    callBack = s =>
                    {
                        try
                        {
                            renderCallBack(s);
                        }
                        finally
                        {
                            Interlocked.Decrement(ref CurrentRenderThreads);
                        }
                    };
                    break;
            }
            return ThreadPool.QueueUserWorkItem(callBack, state);
        }
    }
}
