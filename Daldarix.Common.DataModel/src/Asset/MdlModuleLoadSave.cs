/*
 * Copies a module file and the files it depends on into an export folder tree next to a target
 * file name. Save does nothing if the target file already exists or the handle has no module info.
 * It copies the module file itself into the target's folder, and stops there for AXF handles.
 * Otherwise it copies module imports into subfolders of that folder and textures into a "textures"
 * folder one level above it. Each destination folder is checked with IsWithinFolder, and entries
 * that would fall outside are skipped.
 */
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Base;

namespace Daldarix.Common.DataModel.Asset
{
	using System;
	using System.IO;

	public static class MdlModuleLoadSave
	{
		/// <summary>
		/// The file named by fileName is never written here; only its parent and grandparent
		/// folders are used as destinations.
		/// </summary>
		public static void Save(Common.Asset.Asset.MdlFileHandle handle, string fileName)
		{
			if (File.Exists(fileName))
			{
				return;
			}

			if (handle.ModuleInfo == null)
			{
				return;
			}

            var fullFolder = Directory.GetParent(fileName).FullName;

            FileHelpers.CreateDirectorySafe(fullFolder);
            string customerFolder = Directory.GetParent(fullFolder).FullName;

            var mdlFileName = handle.Uri.LocalPath;
            var mdlShortFileName = Path.GetFileName(mdlFileName);
            if (File.Exists(mdlFileName))
            {
                // Copy without overwrite, so an existing file of the same name in the target
                // folder makes this throw.
                File.Copy(mdlFileName, Path.Combine(fullFolder, mdlShortFileName));
            }

            if (handle.IsAxf)
            {
                return;
            }

            foreach (var moduleImport in handle.ModuleInfo.ModuleImportInfos)
            {
                // Module paths use "::" as a separator, e.g. "lib::base" becomes the subfolder
                // "lib\base".
                var relativePath = moduleImport.Value.RelativePath.Replace("::", "\\");
                var absolutePath = moduleImport.Value.AbsolutePath;
                var moduleFolder = Path.Combine(fullFolder, relativePath);
                if (!IsWithinFolder(fullFolder, moduleFolder))
                {
                    continue;
                }
                FileHelpers.CreateDirectorySafe(moduleFolder);
                if (File.Exists(absolutePath))
                {
                    File.Copy(absolutePath, Path.Combine(moduleFolder, Path.GetFileName(absolutePath)));
                }
            }

            var texturesFolder = Path.Combine(customerFolder, "textures");
            FileHelpers.CreateDirectorySafe(texturesFolder);
            foreach (var texture in handle.ModuleInfo.TextureInfos)
            {
                // Example: "/metal/steel.png" becomes "\metal\steel.png", the last separator is at
                // 6, and Substring(1, 5) gives subfolder "metal".
                var relativePath = texture.Value.RelativePath.Replace("/", "\\");
                var absolutePath = texture.Value.AbsolutePath;
                var separatorIndex = relativePath.LastIndexOf("\\");
                // An index of 1 or less, as with "\steel.png", puts the texture directly in the
                // textures folder.
                var subFolder = separatorIndex > 1 ? relativePath.Substring(1, separatorIndex - 1) : string.Empty;
                var textureFolder = Path.Combine(texturesFolder, subFolder);
                if (!IsWithinFolder(texturesFolder, textureFolder))
                {
                    continue;
                }
                FileHelpers.CreateDirectorySafe(textureFolder);
                if (File.Exists(absolutePath))
                {
                    File.Copy(absolutePath, Path.Combine(textureFolder, Path.GetFileName(absolutePath)), true);
                }
            }
		}

		private static bool IsWithinFolder(string baseFolder, string path)
		{
			var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			// GetFullPath resolves ".." segments, and the appended separator stops "C:\out" from
			// matching "C:\outside".
			var basePath = Path.GetFullPath(baseFolder).TrimEnd(separators) + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		public static Daldarix.Exchange.Scene.Types.Materials.GenericMaterialData Load(string dirName)
		{
			var newMat = new Daldarix.Exchange.Scene.Types.Materials.GenericMaterialData();

			return newMat;
		}
	}
}
