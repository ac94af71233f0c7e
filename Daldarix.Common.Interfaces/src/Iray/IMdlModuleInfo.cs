using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// This interface defines a contract for any object that deals with implementing an MDL module.
    /// </summary>
    public interface IMdlModuleInfo : IDisposable
    {
        /// <summary>
        /// Exposes the dictionaries themselves, so callers can change their contents but not
        /// replace them through this interface.
        /// </summary>
        IList<IMdlMaterialDefinitionInfo> MaterialDefinitionList { get; }
        Dictionary<IrayDbId, IrayTextureInfo> TextureInfos { get; }
        Dictionary<IrayDbId, IrayModuleInfo> ModuleImportInfos { get; }
        string ModuleName { get; set; }
        string OriginalFileName { get; set; }
    }
}
