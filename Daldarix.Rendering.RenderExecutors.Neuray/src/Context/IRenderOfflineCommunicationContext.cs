/*
 * Exposes the communication manager for offline rendering, and its attribute names
 * OfflineCommunicationManagement as the implementation.
 */
namespace Daldarix.Rendering.RenderExecutors.Context
{
    using Daldarix.ObjectPanarchy.Panarchy.Attributes;
    using Daldarix.Rendering.RenderExecutors.Manage;

    public interface IRenderofflineCommunicationContext
    {
        [Implementation(typeof(OfflineCommunicationManagement))]
        ICommunicationManagement CommunicationManagement { get; }
    }
}
