/*
 * Groups what a render executor shares with its document context: the context provider, the render
 * definition provider, the offline rendering status and the store of commands for the next frame.
 */
using System.Reflection;
using Daldarix.Rendering.RenderExecutors.Executors;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Rendering.RenderExecutors.Context
{
	[Obfuscation( Exclude = true)]
	public interface IRenderExecutorDocContext
	{
		RenderExecutorContextProv ViewRenderExecutorContextProv { get; }

        [Implementation( typeof( RenderDefinitionProv ) )]
        IRenderDefinitionProv RenderDefinitionProv { get; }

        OfflineRenderingStatus OfflineRenderingStatus { get; }

        NextFrameCommandStore CommandStore { get; }
	}
}
