/*
 * Builds a new, live-updatable background plate data model from an environment's backplate
 * settings and a texture that has already been resolved.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Exchange.Scene.Types;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class BuildBackgroundPlate
    {
        public BackgroundPlateDataModel Build(EnvironmentData environmentData, IInventoryTextureDataModel backplateTex)
        {
            var backgroundPlate = new BackgroundPlateDataModel();
            // If the environment has no explicit backplate name, the plate is named after the
            // environment, so an environment named "Studio" yields "Studio Backplate".
            backgroundPlate.Name = environmentData.BackgroundPlateName ?? environmentData.Name + " Backplate";
            backgroundPlate.Texture = backplateTex;
            backgroundPlate.TextureOperations = new TextureOperations();
            backgroundPlate.CanBeLiveUpdated = true;
            backgroundPlate.FillBackground = environmentData.BackgroundPlateFitToCamera;
            return backgroundPlate;
        }
    }
}
