using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
	/// <summary>
	/// A developer aid: while OutputOverride is set, the viewport draws every model with that
	/// special output (depth, normals, pick IDs...) instead of its material. It runs before the
	/// world pass is filled, so the models drawn after it take the override.
	/// </summary>
	public class OutputOverrideDebugDrawingExtension : IViewportDrawingExtension, IBuilderAware
	{
		private readonly IViewportDrawingExtensionManager extensionManager;

		public OutputOverrideDebugDrawingExtension(IViewportDrawingExtensionManager extensionManager)
		{
			this.extensionManager = extensionManager;
		}

		/// <summary>
		/// None draws the materials as they are.
		/// </summary>
		public MaterialDescription.SpecialOutputEnum OutputOverride { get; set; }

		public int Priority
		{
			get { return 0; }
		}

		public void BuildWorldPass(IProjectDrawingStrategy strategy, Daldarix.LorbeTra.Drawing.Interfaces.IDrawingPass pass)
		{
			if (OutputOverride == MaterialDescription.SpecialOutputEnum.None)
				return;

			pass.DrawingState.MaterialOverride = new SpecialOutputMaterial { OutputType = OutputOverride };
		}

		public void OnBuiltUp(string id)
		{
			extensionManager.RegisterPreExtension(this);
		}

		public void OnTearingDown()
		{
			extensionManager.UnregisterPreExtension(this);
		}
	}
}
