/*
 * Holds the contents of an MDL module as returned by IMdlImporter.ImportMdlModuleInfo: its
 * material definitions, plus texture and module-import info, each keyed by Iray database id
 * through the aliases above. ModuleName and OriginalFileName are both settable and kept as
 * separate values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Daldarix.Common.Interfaces.Raytrace.Data;
using DatabaseId = Daldarix.Common.Interfaces.Iray.IrayDbId;
using ModuleInfo = Daldarix.Common.Interfaces.Iray.IrayModuleInfo;
using TextureInfo = Daldarix.Common.Interfaces.Iray.IrayTextureInfo;

namespace Daldarix.Common.Interfaces.Raytrace
{
    public interface IMdlModuleInfo : IDisposable
    {
        IList<IMdlMaterialDefinitionInfo> MaterialDefinitionList { get; }

        Dictionary<DatabaseId, TextureInfo> TextureInfos { get; }

        Dictionary<DatabaseId, ModuleInfo> ModuleImportInfos { get; }

        string ModuleName { get; set; }

        string OriginalFileName { get; set; }
    }
}
