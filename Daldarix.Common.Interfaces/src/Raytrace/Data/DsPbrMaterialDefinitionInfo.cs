using System;
using System.Xml.Serialization;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// A DSPBR material definition of the catalogue, with the version of the catalogue it came from.
    /// </summary>
    [Serializable]
    public class DsPbrMaterialDefinitionInfo : IGenericMaterialDefinitionInfo
    {
        public DsPbrMaterialDefinitionInfo()
        {
            GenericMaterialAttributeSet = new GenericMaterialAttributeSet();
        }

        [XmlIgnore]
        public GenericMaterialAttributeSet GenericMaterialAttributeSet { get; set; }
        public string DisplayName { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }

        /// <summary>
        /// Adds the parameter, or replaces the one of the same name.
        /// </summary>
        public void AddDsPbrMaterialParameter(string parameterName, GenericMaterialParameterAttributeEntry entry)
        {
            GenericMaterialAttributeSet.Attributes[parameterName] = entry;
        }
    }
}
