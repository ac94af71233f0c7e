/*
 * Finds which parts of a model show from outside it. One sampling strategy is built in the bridge
 * context and given the model, then for each of five sample faces a fresh 256 by 256 offscreen
 * frame is drawn with it and picked for part instances over its whole area. The parts from all
 * faces are merged into one list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.Manage
{
	/// <summary>
	/// Finds the parts of a model that can be seen from outside its bounding box: the model is
	/// drawn offscreen from each of the box's sampled sides and the parts picked anywhere in those
	/// views are the ones that matter for its shadows.
	/// </summary>
	public class ShadowRelevanceSampler : IShadowRelevanceSampler
	{
		/// <summary>
		/// Faces 0 to 4 are sampled, and each also counts as one of five steps in the progress.
		/// </summary>
		private const int SampleCount = 5;

		/// <summary>
		/// The pick range below uses the same size, so each pick covers the whole offscreen target.
		/// </summary>
		private const int SampleResolution = 256;

		private readonly IProjectDrawingManager projectDrawingManager;

		private readonly IDrawingManager drawingManager;

		private readonly IAssetAccessor assetAccessor;

		public ShadowRelevanceSampler(IProjectDrawingManager projectDrawingManager, IDrawingManager drawingManager, IAssetAccessor assetAccessor)
		{
			this.projectDrawingManager = projectDrawingManager;
			this.drawingManager = drawingManager;
			this.assetAccessor = assetAccessor;
		}

		public IList<IPartInstanceDataModel> ComputeExpectedShadowRelevantParts(IModelInstanceDataModel modelDataModel, IProgressState progressState)
		{
			var strategy = projectDrawingManager.ConstructStrategyInBridgeContext<ShadowRelevanceSamplingDrawingStrategy>(null);
			strategy.Initialize(new SimpleCurrents(), null, assetAccessor);
			strategy.ModelDataModel = modelDataModel;

			var parts = new List<IPartInstanceDataModel>();
			for (int face = 0; face < SampleCount; face++)
			{
				using (progressState.CreateTask(face, SampleCount))
				{
					// One strategy serves every face, so its face is set again before each pick.
					strategy.FaceSample = face;
					var context = new BaseFrameContext();
					context.DrawIntoOffscreenTarget(new Int32Rect(0, 0, SampleResolution, SampleResolution), Format.R8G8B8A8_UNorm);
					context.DrawingStrategy = strategy;

					var picked = drawingManager.PickObjectRange(context, PickTarget.PartInstance, new Point(0, 0), new Point(SampleResolution, SampleResolution), null, progressState);
					parts.AddRange(picked.OfType<PartPickable>().Select(pickable => pickable.Data));
				}
			}

			// A part seen from several faces is picked once per face; Distinct keeps one entry for
			// it.
			return parts.Distinct().ToList();
		}
	}
}
