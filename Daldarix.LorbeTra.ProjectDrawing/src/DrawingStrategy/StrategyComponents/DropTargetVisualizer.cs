/*
 * Draws a drop target with a given material and texture set by swapping them into the pass's
 * material override for one drawing call. Decals are drawn through DecalUser, everything else
 * through ModelVisualization. The previous override is put back afterwards, so later drawing in
 * the pass is unaffected.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
	public class DropTargetVisualizer
	{
		public DropTargetVisualizer(ModelVisualization modelVisualization, DecalUser decalUser )
		{
			this.modelVisualization = modelVisualization;
			this.decalUser = decalUser;
		}

		public IBaseDataModel ShowDropTarget( IProjectDrawingStrategy strategy, IDrawingPass pass, IBaseDataModel dropTarget, UserMaterial dropMaterial, TextureSet dropTextures)
		{
			if( dropTarget == null)
				return null;

			// The current override is saved so that it can be restored. It may be null, meaning no
			// override.
			var existingMaterial = pass.DrawingState.MaterialOverride;
			var existingTextures = pass.DrawingState.MaterialOverrideTextureSet;

			pass.DrawingState.MaterialOverride = dropMaterial;
			pass.DrawingState.MaterialOverrideTextureSet = dropTextures;
			// Decals are drawn without exclusions; the override sends non-bump-map decals down
			// DoDecalOnPart's override branch.
			if( dropTarget is IDecalDataModel)
				decalUser.SetupDecalNode(strategy, pass, (IDecalDataModel) dropTarget, null);
			else
				modelVisualization.SetupModelComponents(strategy, pass, dropTarget);
			pass.DrawingState.MaterialOverride = existingMaterial;
			pass.DrawingState.MaterialOverrideTextureSet = existingTextures;

			// Returns the target that was passed in, or null when there was none.
			return dropTarget;
		}

		private readonly ModelVisualization modelVisualization;
		private readonly DecalUser decalUser;
	}
}
