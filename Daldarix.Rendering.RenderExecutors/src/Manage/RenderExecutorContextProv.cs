using Daldarix.Rendering.RenderExecutors.Context;

namespace Daldarix.Rendering.RenderExecutors.Manage {
	/// <summary>
	/// Operation context providing class for RenderExecutors
	/// </summary>
	public class RenderExecutorContextProv {
		/// <summary>
		/// Holds no value until a caller sets it.
		/// </summary>
		public IRenderExecutorExecutorContext RenderExecutorContext {
			get;
			set;
		}
	}
}
