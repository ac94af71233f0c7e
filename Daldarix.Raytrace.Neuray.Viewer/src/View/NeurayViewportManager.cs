using System;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.View
{
	/// <summary>
	/// Starts and stops the ray-traced viewport of a view: the view's scene, its render targets and
	/// the render driver, which holds the pause state.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
	public class NeurayViewportManager : INeurayViewportManager
	{
		private readonly INeurayViewManager viewManager;
		private readonly INeurayRenderTargets renderTargets;
		private readonly INeurayRenderDriver renderDriver;
		private readonly IAnimationCurrents animationCurrents;
		private bool isViewportRenderingInitialized;

		public NeurayViewportManager(INeurayViewManager viewManager, INeurayRenderTargets renderTargets, INeurayRenderDriver renderDriver, IAnimationCurrents animationCurrents)
		{
			this.viewManager = viewManager;
			this.renderTargets = renderTargets;
			this.renderDriver = renderDriver;
			this.animationCurrents = animationCurrents;
		}

		public event EventHandler IsPausedChanged
		{
			add { renderDriver.IsPausedChanged += value; }
			remove { renderDriver.IsPausedChanged -= value; }
		}

		public bool IsPaused
		{
			get { return renderDriver.IsPaused; }
		}

		/// <summary>
		/// Builds the view's scene and targets, then starts the render driver.
		/// </summary>
		public void Initialize(bool startPaused)
		{
			InitializeViewportRendering();
			renderDriver.Initialize(startPaused);
		}

		/// <summary>
		/// Declares the view's scene and creates its render targets, once until Shutdown.
		/// </summary>
		public void InitializeViewportRendering()
		{
			if (isViewportRenderingInitialized)
			{
				return;
			}
			viewManager.Initialize(animationCurrents);
			renderTargets.InitializeTargets();
			isViewportRenderingInitialized = true;
		}

		/// <summary>
		/// Stops the driver, then releases the targets and the view's scene.
		/// </summary>
		public void Shutdown(bool clearAnimationCurrents = true)
		{
			renderDriver.Shutdown();
			renderTargets.Shutdown();
			viewManager.Shutdown();
			isViewportRenderingInitialized = false;
		}

		public void Pause()
		{
			renderDriver.Pause();
		}

		public void Unpause()
		{
			renderDriver.Unpause();
		}
	}
}
