/*
 * Holds a settable executor context that stays null until it is assigned.
 */
using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
	public class RenderExecutorExecutorContextProvider 
	{
		public IRenderExecutorExecutorContext RenderExecutorContext { get; set; }
	}
}
