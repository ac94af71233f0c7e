/*
 * Context that ProjectViewDrawingController.DoDrawing obtains for each draw control from the
 * project drawing manager and then asks for a fresh viewport drawing strategy. Its members pair
 * interfaces with concrete types through Implementation attributes, and the visualizer, user and
 * invalidator members are marked Build.
 */
using System;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Manage;
using Daldarix.LorbeTra.ProjectDrawing.MapInvalidation;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
	[Obfuscation(Exclude = true)]
	public interface IDocumentDrawingBridgeContext : IHierarchicalContext, IContext, IServiceProvider, IDisposable
	{
		[Implementation(typeof(ProjectDocumentContextProvider))]
		IProjectDocumentContextProvider DocumentContextProvider { get; }

		/// <summary>
		/// DoDrawing calls this for every full frame and fills in the currents, selection and
		/// drop-target values on the result.
		/// </summary>
		[Implementation(typeof(ViewportProjectDrawingStrategy))]
		IViewportProjectDrawingStrategy CreateViewportDrawingStrategy();

		[Build]
		AnimationVisualizer AnimationVisualizer { get; }

		[Build]
		AxesVisualizer AxesVisualizer { get; }

		[Build]
		BackgroundUser BackgroundUser { get; }

		[Build]
		CameraUser CameraUser { get; }

		[Build]
		CameraVisualization CameraVisualization { get; }

		[Build]
		DecalUser DecalUser { get; }

		[Build]
		CutPlaneUser CutPlaneUser { get; }

		[Build]
		DropTargetVisualizer DropTargetVisualizer { get; }

		[Build]
		LightUser LightUser { get; }

		[Build]
		LightVisualization LightVisualization { get; }

		[Build]
		ModelVisualization ModelVisualization { get; }

		[Build]
		SceneUser SceneUser { get; }

		[Build]
		PhysicsPathVisualizer PhysicsPathVisualizer { get; }

		[Build]
		CutPlaneVisualizer CutPlaneVisualizer { get; }

		[Build]
		[Implementation(typeof(SceneEnvironmentMapInvalidator))]
		ISceneEnvironmentMapInvalidator SceneEnvironmentMapInvalidator { get; }

		[Build]
		[Implementation(typeof(ShadowMapInvalidator))]
		IShadowMapInvalidator ShadowMapInvalidator { get; }

		/// <summary>
		/// The ID mappings carry neither Build nor Implementation attributes.
		/// </summary>
		LightIDMapping LightIDMapping { get; }

		SceneIDMapping SceneIDMapping { get; }

		ModelSceneIDMapping ModelSceneIDMapping { get; }

		ModelGroundShadowIDMapping ModelGroundShadowIDMapping { get; }
	}
}
