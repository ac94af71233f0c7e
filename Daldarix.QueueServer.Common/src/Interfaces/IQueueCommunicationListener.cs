/*
 * Source of enqueue requests, raised as EnqueueRequestReceived events and controlled by
 * StartListening and Shutdown.
 */
using Daldarix.Cloud.Common;
using System;

namespace Daldarix.QueueServer.Common.Interfaces
{
    public interface IQueueCommunicationListener
    {
        void StartListening();
        void Shutdown();
        event EventHandler<EnqueueRequestReceivedEventArgs> EnqueueRequestReceived;
    }
}
