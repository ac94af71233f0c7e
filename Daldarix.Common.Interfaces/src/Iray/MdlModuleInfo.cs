using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// Base class for resources identified by name and absolute and relative file paths. These
    /// infos are stored by <see cref="MdlModuleInfo"/>.
    /// </summary>
    [Serializable]
    public class IrayResourceInfo
    {
        public string AbsolutePath { get; set; }
        public string RelativePath { get; set; }
    }

    /// <summary>
    /// Stores info about a texture resource in a module.
    /// </summary>
    [Serializable]
    public class IrayTextureInfo : IrayResourceInfo
    {        
    }

    /// <summary>
    /// Stores info about an imported module.
    /// </summary>
    [Serializable]
    public class IrayModuleInfo : IrayResourceInfo
    {        
    }

    /// <summary>
    /// Wrapper to identify DB elements without exposing element's representation.
    /// </summary>
    [Serializable]
    public class IrayDbId
    {
        /// <summary>
        /// Used as a dictionary key, but no Equals or GetHashCode override is shown, so lookups
        /// match by reference, not by Id.
        /// </summary>
        public string Id;
    }

    /// <summary>
    /// Stores information about an imported MDL module. 
    /// </summary>
    [Serializable]    
    public partial class MdlModuleInfo : IMdlModuleInfo
    {
        string _moduleName;
        /// <summary>
        /// Both dictionaries are excluded from XML serialization, so they come back empty after a
        /// round trip.
        /// </summary>
        [XmlIgnore]
        public Dictionary<IrayDbId, IrayModuleInfo> ModuleImportInfos { get; set; } = new Dictionary<IrayDbId, IrayModuleInfo>();
        [XmlIgnore]
        public Dictionary<IrayDbId, IrayTextureInfo> TextureInfos { get; set; } = new Dictionary<IrayDbId, IrayTextureInfo>();

        public MdlModuleInfo()
        {
            MaterialDefinitionList = new List<IMdlMaterialDefinitionInfo>();
        }

        public IList<IMdlMaterialDefinitionInfo> MaterialDefinitionList { get; set; }
        /// <summary>
        /// Sets/gets the module name (abd logical path).
        /// </summary>
        public string ModuleName
        {
            get
            {
                return _moduleName;
            }
            set
            {
                _moduleName = value;
            }
        }

        public string OriginalFileName { get; set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Two infos are equal only when both the Guid and the non-null ModuleName match; a null
        /// name on the other side is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var objAsModuleInfo = obj as MdlModuleInfo;
            if( objAsModuleInfo == null )
            {
                return false;
            }

            // first check if we have the same Guid from the .mdl file.
            if( !objAsModuleInfo.Guid.Equals( Guid ) )
            {
                return false;
            }
            // if so, the module names must match as well
            if( objAsModuleInfo.ModuleName == null )
            {
                return false;
            }

            // If this instance has a null ModuleName and the other does not, the comparison
            // returns false rather than throwing.
            return objAsModuleInfo.ModuleName.Equals( ModuleName );
        }

        /// <summary>
        /// Hashes only the Guid, consistent with Equals since equal objects always share a Guid.
        /// </summary>
        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        /// <summary>
        /// Creates a copy of the module info.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone shares the collections, so each is replaced with a shallow copy; the
            // list and dictionary entries themselves stay shared.
            var clone = (MdlModuleInfo)MemberwiseClone();
            clone.MaterialDefinitionList = new List<IMdlMaterialDefinitionInfo>(MaterialDefinitionList);
            clone.TextureInfos = new Dictionary<IrayDbId, IrayTextureInfo>(TextureInfos);
            clone.ModuleImportInfos = new Dictionary<IrayDbId, IrayModuleInfo>(ModuleImportInfos);
            // string.Copy throws on a null ModuleName, so cloning requires the name to be set.
            clone.ModuleName = string.Copy(ModuleName);
            return clone;
        }

        public Guid Guid { get; set; }
    }
}
