/*
 * Converts between the runtime project data model and its ProjectSubtree file form for
 * FileBasedBaseDataModelStore, which reads and writes the file itself.
 */
using System.IO;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataStore
{
    public class ProjectFileBasedBaseDataModelStore : FileBasedBaseDataModelStore<IProjectDataModel>
    {
        public ProjectFileBasedBaseDataModelStore(string filePath) : base(filePath)
        {
            
        }

        protected override IProjectDataModel ConvertProjectSubtreeToDataModel(ProjectSubtree projectSubtree)
        {
            // A fresh converter is built on every call. It gets the folder that holds the project
            // file and the base class's FileVersionBeingConverted.
            var fileToRuntimeConverter = new FileToRuntimeConverter(projectSubtree, Path.GetDirectoryName(FilePath), FileVersionBeingConverted);
            return fileToRuntimeConverter.ConvertProject();
        }

        protected override ProjectSubtree ConvertDataModelProjectSubtree(IProjectDataModel dataModel)
        {
            // Saving needs only the model; no folder or version is passed to this converter.
            var runtimeToFileConverter = new RuntimeToFileConverter(dataModel);
            return runtimeToFileConverter.Convert();
        }
    }
}
