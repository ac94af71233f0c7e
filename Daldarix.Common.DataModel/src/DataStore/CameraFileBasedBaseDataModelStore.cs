/*
 * Adapts the generic file store to camera models: on load, the base class hands over the project
 * subtree, already version-converted, and FileToRuntimeConverter builds the ICameraDataModel from
 * it; on save, the model is converted back into a subtree that the base class writes as XML.
 */
using System.IO;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Project.Versioning;

namespace Daldarix.Common.DataModel.DataStore
{
    public class CameraFileBasedBaseDataModelStore : FileBasedBaseDataModelStore<ICameraDataModel>
    {
        public CameraFileBasedBaseDataModelStore(string filePath)
            : base(filePath)
        {
        }

        /// <summary>
        /// Reached only for a non-empty file; an empty file makes the base store return null
        /// without calling this.
        /// </summary>
        protected override ICameraDataModel ConvertProjectSubtreeToDataModel(Common.Project.Types.ProjectSubtree projectSubtree)
        {
            // Relative paths in the preset resolve against the preset file's own folder.
            var converter = new FileToRuntimeConverter(projectSubtree, Path.GetDirectoryName(FilePath), 0f);

            return converter.ConvertCameraPackageFile();
        }

        protected override Common.Project.Types.ProjectSubtree ConvertDataModelProjectSubtree(ICameraDataModel dataModel)
        {
            return DataModelToProjectSubtreeConverter.Convert(dataModel);
        }
    }
}
