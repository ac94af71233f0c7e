/*
 * File-backed store for inventory material data models. It supplies the two conversions its base
 * store calls: from a ProjectSubtree read from the file into a material model, and from a material
 * model back into a ProjectSubtree.
 */
using System;
using System.IO;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.Manage
{
    public class MaterialFileBasedBaseDataModelStore : FileBasedBaseDataModelStore<IInventoryMaterialDataModel>
    {
        public MaterialFileBasedBaseDataModelStore(string filePath)
            : base(filePath)
        {
        }

        protected override IInventoryMaterialDataModel ConvertProjectSubtreeToDataModel(ProjectSubtree projectSubtree)
        {
            // The converter receives the directory that holds FilePath, not the file path itself.
            FileToRuntimeConverter fileToRuntimeConverter = new FileToRuntimeConverter(projectSubtree, Path.GetDirectoryName(FilePath), 0f);
            // The subtree is read as a material package, giving a single material model.
            return fileToRuntimeConverter.ConvertMaterialPackageFile();
        }
        
        protected override ProjectSubtree ConvertDataModelProjectSubtree(IInventoryMaterialDataModel dataModel)
        {
            return DataModelToProjectSubtreeConverter.Convert(dataModel);
        }
    }
}
