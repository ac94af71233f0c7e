/*
 * Handle for an MDL module file that keeps the module's Uri, an in-memory module description that
 * is not serialized, and a module reference path derived from that description. Only Guid, Uri and
 * ModuleReferencePath go through XML, so after ReadXml, ModuleInfo stays null until it is set
 * again.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Daldarix.Common.Base.General;
    using Daldarix.Common.Interfaces.Raytrace;
    using MdlMaterialDefinitionInfo = Daldarix.Common.Interfaces.Iray.MdlMaterialDefinitionInfo;


    [Serializable]
    public class MdlFileHandle : AssetHandle, IXmlSerializable
    {
        public Uri Uri { get; set; }
        private IMdlModuleInfo _moduleInfo = null;

        [XmlIgnore]
        public IMdlModuleInfo ModuleInfo
        {
            get { return _moduleInfo; }
            set
            {
                _moduleInfo = value;

                // Setting the module info also rewrites the reference path by removing every
                // "axf::" from the module name, e.g. "axf::paint" becomes "paint". The value must
                // not be null, since its ModuleName is read here.
                ModuleReferencePath = ModuleInfo.ModuleName.Replace("axf::", null);
            }
        }

        public bool IsAxf
        {
            // True when ".axf" occurs anywhere in the Uri text; this needs a non-null Uri.
            get { return Uri.ToString().Contains(".axf"); }
        }

        public MdlMaterialDefinitionInfo GetInfoForDefinition(string materialDefinitionName)
        {
            // Returns the first definition with exactly that name. The result is null when there
            // is no module info, no match, or a match that is not the Iray info type.
            return ModuleInfo?.MaterialDefinitionList.FirstOrDefault(item => item.MaterialDefinitionName == materialDefinitionName) as MdlMaterialDefinitionInfo;
        }

        public string ModuleReferencePath { get; set; }

        public override string ToString()
        {
            return "MDL File: " + (Uri == null ? "(null)" : Uri.ToString());
        }

        #region XML Serialization

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string attribute = reader.GetAttribute("Guid");
            // Missing or empty attributes leave the current values in place, so an empty Uri
            // written by WriteXml does not reset Uri on read.
            if (!string.IsNullOrEmpty(attribute))
            {
                Guid = new Guid(attribute);
            }

            string moduleReferencePath = reader.GetAttribute("ModuleReferencePath");
            if (!string.IsNullOrEmpty(moduleReferencePath))
            {
                ModuleReferencePath = moduleReferencePath;
            }

            string uri = reader.GetAttribute("Uri");
            if (!string.IsNullOrEmpty(uri))
            {
                // The absolute form is tried first, then the relative form; a string that is
                // neither still gets one absolute parse, and if that throws the Uri is cleared to
                // null.
                if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                {
                    Uri = new Uri(uri);
                }
                else if (Uri.IsWellFormedUriString(uri, UriKind.Relative))
                {
                    Uri = new Uri(uri, UriKind.Relative);
                }
                else
                {
                    try
                    {
                        Uri = new Uri(uri);
                    }
                    catch
                    {
                        Uri = null;
                    }
                }
            }

            // Skip moves the reader past the whole element, including any content.
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Guid", Guid.ToString());
            writer.WriteAttributeString("Uri", Uri == null ? string.Empty : Uri.ToString());
            writer.WriteAttributeString("ModuleReferencePath", ModuleReferencePath ?? string.Empty);
        }

        #endregion
    }
}
