/*
 * Result of IMdlImporter.ImportMdlModuleInfo: the module's material definitions, texture and
 * module import details keyed by IrayDbId, and settable module and source file names.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Iray;

namespace Daldarix.Common.Interfaces.Neuray
{
    public interface IMdlModuleInfo : IDisposable
    {
        IList<IMdlMaterialDefinitionInfo> MaterialDefinitionList { get; }
        Dictionary<IrayDbId, IrayTextureInfo> TextureInfos { get; }
        Dictionary<IrayDbId, IrayModuleInfo> ModuleImportInfos { get; }
        string ModuleName { get; set; }

        string OriginalFileName { get; set; }
    }
}
