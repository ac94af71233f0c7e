/*
 * Exposes Windows Forms open and save dialog instances, one property per kind of file such as
 * projects, images, textures, materials, cameras, environments, hot keys and swatch palettes,
 * together with the WPF main window and a Win32 owner handle. The two methods take a batch of
 * chosen material or camera file names and return a string array.
 */
using Daldarix.Common.Interfaces;
using System.Windows;
using System.Windows.Forms;

namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IFileDialogManager
{
	OpenFileDialog OpenProjectFileDialog { get; }

	OpenFileDialog OpenImageFileDialog { get; }

	OpenFileDialog OpenTextureFileDialog { get; }

	OpenFileDialog OpenVideoFileDialog { get; }

	OpenFileDialog OpenMaterialFileDialog { get; }

	OpenFileDialog OpenCameraFileDialog { get; }

	OpenFileDialog OpenEnvironmentFileDialog { get; }

	OpenFileDialog OpenBackgroundPlateFileDialog { get; }

	OpenFileDialog OpenForegroundPlateFileDialog { get; }

	OpenFileDialog OpenBoostConfigurationFileDialog { get; }

	OpenFileDialog OpenHotKeyFileDialog { get; }

	OpenFileDialog OpenIESProfileDialog { get; }

	OpenFileDialog ImportFileDialog { get; }

	OpenFileDialog OpenSwatchPaletteFileDialog { get; }

	SaveFileDialog SaveProjectFileDialog { get; }

	SaveFileDialog SaveSunLightInfoFileDialog { get; }

	SaveFileDialog SaveImageFileDialog { get; }

	SaveFileDialog SaveMaterialFileDialog { get; }

	SaveFileDialog ExportMdlFileDialog { get; }

	SaveFileDialog SaveCameraFileDialog { get; }

	SaveFileDialog SaveTextureFileDialog { get; }

	SaveFileDialog SaveBackplateFileDialog { get; }

	SaveFileDialog SaveEnvironmentFileDialog { get; }

	SaveFileDialog SaveBoostConfigurationFileDialog { get; }

	SaveFileDialog SaveHotKeyFileDialog { get; }

	SaveFileDialog ExportFileDialog { get; }

	SaveFileDialog ExportSwatchPaletteFileDialog { get; }

	/// <summary>
	/// This is a WPF window, while the dialogs above are Windows Forms types, whose ShowDialog
	/// overload takes an IWin32Window owner rather than a WPF Window.
	/// </summary>
	Window MainWindow { get; }

	IWin32Window Win32Window { get; }

	/// <summary>
	/// Callers go on with the returned array rather than the names they passed in.
	/// </summary>
	string[] ConfirmMaterialFilenamesAndWarnUser(string[] filenames);

	string[] ConfirmCameraFilenamesAndWarnUser(string[] filenames);
}
