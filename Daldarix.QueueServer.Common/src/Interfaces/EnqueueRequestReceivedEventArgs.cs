/*
 * Event data for IQueueCommunicationListener.EnqueueRequestReceived, carrying the request's render
 * output settings, which only the constructor sets.
 */
using Daldarix.Common.Interfaces.RenderOutputSettings;

using System;

namespace Daldarix.QueueServer.Common.Interfaces
{
    public class EnqueueRequestReceivedEventArgs : EventArgs
    {
        public IRenderOutputSettings RenderOutputSettings { get; private set;}

        public EnqueueRequestReceivedEventArgs(IRenderOutputSettings renderOutputSettings)
        {
            RenderOutputSettings = renderOutputSettings;
        }
    }
}
