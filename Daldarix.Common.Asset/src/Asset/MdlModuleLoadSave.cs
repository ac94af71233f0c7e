/*
 * Copies an MDL module and its dependencies into an asset folder, and works out where an asset's
 * textures live. Save copies the module file to the target path. For non-AXF modules it then
 * copies each imported module and texture into a tree under a "shaders" folder derived from the
 * target's directory. It reads only the handle's Uri and ModuleInfo, and does nothing when there
 * is no module info or the target file already exists.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Collections.Generic;

    using Daldarix.Common.Base.General;
    using Daldarix.Exchange.Scene.Types.Materials;

    public static class MdlModuleLoadSave
    {
        public const string MdlAssetDirectoryName = "Materials";
        public const string MdlAssetShaderDirectoryName = "shaders";
        public const string MdlAssetTexturesDirectoryName = "textures";
        public const string MdlTempPathRoot = @"\Assets\" + MdlAssetDirectoryName;
        public static readonly List<string> ShaderPathList = new List<string>();

        public static void Save(MdlFileHandle handle, string targetPath)
        {
            var moduleInfo = handle.ModuleInfo;
            if(moduleInfo == null)
                return;
            
            var moduleAssetPath = targetPath;
            // An existing target file ends the save before any directory or file is touched.
            if (LongFile.Exists(moduleAssetPath) || moduleInfo == null) { return; }

            var directoryName = LongDirectory.GetParent(moduleAssetPath).FullName;

            // create the target path
            FileHelpers.CreateDirectorySafe(directoryName);

            // copy the mdl mdle itself
            string sourceFilePath = handle.Uri.LocalPath;
            if (LongFile.Exists(sourceFilePath))
            {
                LongFile.Copy(sourceFilePath, targetPath);
            }
            // AXF modules get only the module file copied; their imports and textures are not.
            if (handle.IsAxf) return;
            // Keeps the directory text before the first "shaders" and appends "shaders\", e.g.
            // "C:\lib\shaders\wood" gives "C:\lib\shaders\".
            var shadersPath = directoryName.Split(new[] { MdlAssetShaderDirectoryName }, StringSplitOptions.None)[0] + @"shaders\";
            // copy the imported modules
            foreach (var moduleInfoImport in moduleInfo.ModuleImportInfos)
            {
                var name = (moduleInfoImport.Value.RelativePath.Replace("mdl::", null)).Replace("::", @"\"); ;
                var origFilePath = moduleInfoImport.Value.AbsolutePath;
                var fullPath = Path.Combine(shadersPath, name);
                var parent = fullPath.Substring(0, fullPath.LastIndexOf(@"\"));
                FileHelpers.CreateDirectorySafe(parent);
                if (LongFile.Exists(origFilePath))
                {
                    LongFile.Copy(origFilePath, Path.Combine(parent, Path.GetFileName(origFilePath)));
                }
            }
            foreach (var moduleInfoTexture in moduleInfo.TextureInfos)
            {
                var name = (moduleInfoTexture.Value.RelativePath.Replace("/", @"\"));
                var origFilePath = moduleInfoTexture.Value.AbsolutePath;
                var pathLength = name.LastIndexOf(@"\");
                // Drops the first character and the file name, keeping everything from index 1 up
                // to and including the last backslash.
                var healName = name.Substring(1, pathLength);



                var fullPath = Path.Combine(shadersPath, healName);
                FileHelpers.CreateDirectorySafe(fullPath);
                var copyFull =Path.Combine(fullPath, Path.GetFileName(origFilePath));
                // Textures already present at the destination are not copied again.
                if (LongFile.Exists(origFilePath) && !LongFile.Exists(copyFull))
                {
                    LongFile.Copy(origFilePath, copyFull);
                }
            }
        }

        public static GenericMaterialData Load(string dirName)
        {
            return new GenericMaterialData();
        }

        public static string MdlTextureDirNameFromAssetPath(string assetPath)
        {
            //old 1 material:1 directory method; adding 1 material:1 assets method, so checking either
            var assetDirectory = System.IO.Path.GetDirectoryName(assetPath);
            // The first candidate is a "textures" folder beside the asset's directory, e.g.
            // "C:\A\Mat1\m.mdl" gives "C:\A\textures", which is returned only if it exists.
            string directory = System.IO.Path.Combine(System.IO.Directory.GetParent(assetDirectory)?.FullName ?? string.Empty,
                MdlAssetTexturesDirectoryName);
            if(System.IO.Directory.Exists(directory))
                return directory;

            // Otherwise "C:\A\Mat1\textures" is returned without checking that it exists.
            directory = System.IO.Path.Combine(assetDirectory ?? string.Empty,
                MdlAssetTexturesDirectoryName);
            return directory;
        }
    }
}
