using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manipulate
{
    [Obfuscation(Exclude = true)]
    public interface ICameraFileOperator
    {
        /// <summary>
        /// Apply a .bscam file to the camera and world datamodels.
        /// </summary>
        /// <param name="cameraFilePath">The path to the .bscam file containing the settings to apply.</param>
        /// <param name="worldDataModel">The world datamodel.</param>
        /// <param name="animationSetDataModel">The animation instance</param>
        /// <returns>True if the camera package could be used. False otherwise.</returns>
        bool ApplyCameraPackage(string cameraFilePath, IWorldDataModel worldDataModel, IAnimationSetDataModel animationSetDataModel);


        /// <summary>
        /// Overload that applies several camera files in one call.
        /// </summary>
        bool ApplyCameraPackage(string[] cameraFilePaths, IWorldDataModel worldDataModel, IAnimationSetDataModel animationSetDataModel);


        /// <summary>
        /// Save the camera and world settings to a .bscam file.
        /// </summary>
        /// <param name="cameraPackagePath">The file path to save to.</param>
        /// <param name="cameraDataModel">The camera datamodel.</param>
        void SaveCameraDocumentFile(string cameraPackagePath, ICameraDataModel cameraDataModel);
    }
}
