/*
 * Implements the MDL importer interface without reading any module; each call builds fresh info
 * objects from the name it is given. An AXF request becomes a module named after the material,
 * holding one definition that uses the material name as both its definition name and its display
 * name. Plain module imports, MI imports and definition lookups return objects that carry only the
 * given name.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Neuray;
using IMdlMaterialDefinitionInfo = Daldarix.Common.Interfaces.Iray.IMdlMaterialDefinitionInfo;
using MdlMaterialDefinitionInfo = Daldarix.Common.Interfaces.Iray.MdlMaterialDefinitionInfo;
using MdlModuleInfo = Daldarix.Common.Interfaces.Iray.MdlModuleInfo;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizMdlImporter : IMdlImporter
    {
        public void Dispose()
        {
        }

        public IMdlModuleInfo ImportMdlModuleInfo(string moduleName, bool isAxf)
        {
            // AXF inputs are routed to the single-definition path, so callers get one material
            // definition back instead of an empty module.
            if (isAxf) return ImportAxfFile(moduleName);
            return new MdlModuleInfo
            {
                ModuleName = moduleName
            };
        }

        public IMdlModuleInfo ImportAxfFile(string materialName)
        {
            MdlMaterialDefinitionInfo definition = new MdlMaterialDefinitionInfo();
            definition.MaterialDefinitionName = materialName;
            definition.DisplayName = materialName;
            List<IMdlMaterialDefinitionInfo> definitions = new List<IMdlMaterialDefinitionInfo>();
            definitions.Add(definition);
            // The module receives its own copy of the one-item definition list.
            return new MdlModuleInfo
            {
                ModuleName = materialName,
            MaterialDefinitionList = new List<IMdlMaterialDefinitionInfo> (definitions) };
        }

        public IMdlMaterialDefinitionInfo GetMdlMaterialDefinition(string materialDefinitionName)
        {
            return new MdlMaterialDefinitionInfo
            {
                MaterialDefinitionName = materialDefinitionName
            };
        }

        public IMdlModuleInfo ImportMdlModuleInfoFromMi(string pathToMi, List<string> materialDefinitionsToImport)
        {
            return new MdlModuleInfo
            {
                ModuleName = pathToMi
            };
        }
    }
}
