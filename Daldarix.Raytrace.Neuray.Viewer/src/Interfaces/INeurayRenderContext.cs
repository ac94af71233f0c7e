/*
 * Defines the output rendering context. Implementation attributes name the concrete class behind
 * each member, and Provides attributes list the further interfaces a member is offered as. It
 * gathers the target copier, view manager, viewport information, output settings, output driver
 * and targets, the camera, environment and cut-plane mapper factories, and the viewport
 * transactor, and is disposable.
 */
#region Using

using System;

using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Render;
using Daldarix.Raytrace.Neuray.Viewer.View;
using Daldarix.Raytrace.Neuray.Mapper.Mappers;
using IOutputRenderDriver = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IOutputRenderDriver;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayRenderContext : IContext, IDisposable
	{
		#region Building & Driving

		[Implementation(typeof(CopiedRenderTargetProvider))]
		ICopiedRenderTargetProvider BuildRenderTargetCopier();

		[Implementation(typeof(View.NeurayViewManager))]
		INeurayViewManager NeurayViewManager { get; }
		
		[Implementation(typeof(RenderViewportInformation))]
		IViewportInformation ViewportInfo { get; }

		/// <summary>
		/// Offered under both the read-only and the writable settings interface.
		/// </summary>
		[Provides(typeof(IOutputSettings))]
		[Provides(typeof(IOutputSettingsWrite))]
		OutputSettings OutputSettings { get; }
		/// <summary>
		/// Typed as INeurayRenderDriver, implemented by OutputRenderDriver, and also offered as the
		/// renderer API's output driver interface.
		/// </summary>
		[Provides(typeof(IOutputRenderDriver))]
		[Implementation(typeof(OutputRenderDriver))]
		INeurayRenderDriver RenderDriver { get; }

		/// <summary>
		/// Unlike its neighbours, this member carries no attribute naming an implementation or a
		/// provided interface.
		/// </summary>
		OutputRenderTargets OutputTargets { get; }

		[Implementation(typeof (CameraMapper))]
		ICameraMapper CreateCameraMapper();
		[Implementation(typeof(EnvironmentMapper))]
		IEnvironmentMapper CreateEnvironmentMapper();

		/// <summary>
		/// [Manipulate] This will eventually apply cut planes.
		/// </summary>
		[Implementation(typeof(CuttingPlanesMapper))]
		ICuttingPlanesMapper CreateCutPlanesMapper();

		/// <summary>
		/// This provides transactor methods against the render target buffers.
		/// </summary>
		[Provides(typeof(ITransactor))]
		[Provides(typeof(IViewportTransactor))]
		ViewportTransactor ViewportTransactor { get; }

		#endregion
	}
}
