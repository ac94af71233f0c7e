using System;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// Contains information about a MDL material definition.
    /// </summary>
    [Serializable]    
    public partial class MdlMaterialDefinitionInfo : IMdlMaterialDefinitionInfo, Raytrace.IGenericMaterialDefinitionInfo
    {
        public MdlMaterialDefinitionInfo()
        {
            // Created up front so the property is never null after construction.
            GenericMaterialAttributeSet = new GenericMaterialAttributeSet();
        }

        /// <summary>
        /// Sets/gets the generic material attribute set read from the material declaration.
        /// </summary>
        [XmlIgnore]
        public GenericMaterialAttributeSet GenericMaterialAttributeSet { get; set; }
        public string DisplayName { get; set; }
        public string MaterialDefinitionName { get; set; }
        public string Author { get; set; }
        public string Copyright { get; set; }
        public string Description { get; set; }

        public void Dispose()
        {
        }

    }
}
