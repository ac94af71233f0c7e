/*
 * Declares the single operation that hands a render job and its target queue host over for
 * sending.
 */
using System.Reflection;
using Daldarix.Common.DataModel.RenderJob;

namespace Daldarix.Queue.Client.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IQueueClient
    {
        void DoEnqueueFileInQueueInParallel(IRenderJobDm renderJobDm, string queuehost);
    }
}
