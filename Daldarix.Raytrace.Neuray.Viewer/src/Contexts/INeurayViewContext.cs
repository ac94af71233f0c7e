#region Using

using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Neuray.Viewer.Drawing;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.View;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.ProjectDrawing.Controls;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Contexts
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayViewContext
	{
		#region Drawing

		/// <summary>
		/// Registered as both the drawing settings and the draw controller services.
		/// </summary>
		[Provides(typeof(IProjectViewDrawingControllerSettings))]
		[Provides(typeof(IDrawController))]
		NeurayProjectDrawingController NeurayDrawingController { get; }

		/// <summary>
		/// Built once per container and shared by every consumer.
		/// </summary>
		[Build(CreationRules.Singleton)]
		DrawControlController DrawControlController { get; }
		[Implementation(typeof (DrawControlPicker))]
		IDrawControlPicker DrawControlPicker { get; }

		[Implementation(typeof(NeurayViewportManager))]
		INeurayViewportManager NeurayViewportManager { get; }
		
		/// <summary>
		/// Provide render target metadata for IUpdateableRectangle / INeurayOffsetTranslator to work from, as well as something to feed into a texture usage.
		/// </summary>
		[Implementation(typeof(NeurayRenderTargets))]
		[Provides(typeof(IViewportInformation))]
		INeurayRenderTargets NeurayTargets { get; }

		/// <summary>
		/// Provide an implementation of ITransactor (and IViewportTransactor) pointing at the NeurayTargets metadata.
		/// </summary>
		[Provides(typeof(ITransactor))]
		[Provides(typeof(IViewportTransactor))]
		ViewportTransactor ViewportTransactor { get; }

		/// <summary>
		/// This creates an actual copy of the render target
		/// </summary>
		[Implementation(typeof(CopiedRenderTargetProvider))]
		ICopiedRenderTargetProvider BuildRenderTargetCopier();

		#endregion

		/// <summary>
		/// This provides mappers to the renderer for setting rendering attributes such as camera and environment.
		/// </summary>
		[Provides(typeof(ISceneSetupNamesSource))]
		[Provides(typeof(INeurayViewManager))]
		NeurayViewManager NeurayViewManager { get; }

		/// <summary>
		/// This driver is responsible for preparing the renderer with data from a project.  It's the central mover between the project and rendering.
		/// </summary>
		[Implementation(typeof(NeurayRenderDriver))]
		INeurayRenderDriver NeurayRenderDriver { get; }

		/// <summary>
		/// Keeps the full and small-mode resolutions.
		/// </summary>
		[Implementation(typeof(ResolutionSettings))]
		IResolutionSettings ResolutionSettings { get; }

		[Implementation(typeof(Snapshot.NeuraySnapshotManager))]
		Snapshot.INeuraySnapshotManager NeuraySnapshotManager { get; }

		/// <summary>
		/// Estimates how costly the current view is to render.
		/// </summary>
		[Implementation(typeof(ViewComplexityHeuristicAnalyzer))]
		IViewComplexityHeuristicAnalyzer ViewComplexityHeuristicAnalyzer { get; }
	}
}
