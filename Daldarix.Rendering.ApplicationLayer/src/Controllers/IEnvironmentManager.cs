/*
 * Declares the contract for creating and loading environment and backplate backgrounds from a file
 * path, a dialog or an IWebFileViewModel. It also covers reloading them from disk and placing an
 * IES light from a path. Nothing in the interface fixes a call order.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
    [Obfuscation(Exclude = true)]
    public interface IEnvironmentManager
    {
        void NewEnvironment(string filename, bool selectNode);
        void NewEnvironmentWithDialog(bool selectNode);
        void NewEnvironmentSky(bool selectNode);
        void LoadEnvironment(string filename);
        void LoadEnvironmentWithDialog();
        /// <summary>
        /// Overload that takes an existing IBackgroundDataModel along with the path, unlike the
        /// path-only overload above.
        /// </summary>
        void LoadEnvironment(string filename, IBackgroundDataModel background);
        void ReplaceEnvironmentFile(string filename, IBackgroundDataModel background);
        /// <summary>
        /// Unlike the parameterless dialog overload, this one returns a string to the caller.
        /// </summary>
        string LoadEnvironmentWithDialog(IBackgroundDataModel background);
        void NewBackplate(string filename, bool selectNode);
        void NewBackplateWithDialog(bool selectNode);

        void LoadBackplate(string filename);
        void LoadBackplateWithDialog();
        void LoadBackplate(string filename, IBackgroundPlateDataModel backgroundPlate);
        void LoadBackplateWithDialog(IBackgroundPlateDataModel backgroundPlate);
        /// <summary>
        /// Reports its outcome as a bool that callers can branch on.
        /// </summary>
        bool AdjustCameraAspectRatioForBackgroundPlate(IBackgroundPlateDataModel backgroundPlate);
        void LoadEnvironment(IWebFileViewModel environmentFile);
        void NewBackplate(IWebFileViewModel dragImageFile, bool selectNode);
        void RefreshBackgroundFromDisk(IInventoryTextureDataModel dataModel);
        void ReloadEnvironmentFromDisk(IBackgroundDataModel dataModel);
        /// <summary>
        /// Takes the target viewport, a file path and a WPF System.Windows.Point for the location.
        /// </summary>
        void NewIesLightFromPath(Common.Interfaces.Drawing.IViewport viewport, string path, System.Windows.Point location);
    }
}
