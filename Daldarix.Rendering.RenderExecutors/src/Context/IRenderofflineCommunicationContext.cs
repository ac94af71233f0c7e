/*
 * Exposes the communication manager as one read-only property, whose attribute refers to
 * OfflineCommunicationManagement.
 */
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Rendering.RenderExecutors.Context
{
	public interface IRenderofflineCommunicationContext
	{
        [Implementation(typeof(OfflineCommunicationManagement))]
        ICommunicationManagement CommunicationManagement { get; }
	}
}
