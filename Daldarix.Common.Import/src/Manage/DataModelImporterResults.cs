using System.Collections.Generic;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Common.Import.Manage
{
    /// <summary>
    /// Collects what an import produced, along with the choices that drove it.
    /// </summary>
    public class DataModelImporterResults
    {
        ///<summary>
        /// An instance of this class that contains all the options of import.
        ///</summary>
        public DataModelImporterChoices Choices { get; set; }

        ///<summary>
        /// The data model set that was created by import and represents all the data in the file.
        ///</summary>
        public DataModelSet DataModelSet { get; set; }

        ///<summary>
        /// The ImportSession that is responsible for this transaction.
        ///</summary>
        public IImportSession ImportSession { get; set; }

        public List<ModelInstanceDataModel> modelInstanceDataModelsBeingImported
        {
            get; 
            private set;
        }

        ///<summary>
        /// List of all the tasks that will need to be called on the same thread of GUI processing.
        ///</summary>
        public List<VoidDelegate> GuiTasks
        {
            get; 
            private set;
        }

        /// <summary>
        /// Both lists are created here and only their contents change later, because their setters
        /// are private.
        /// </summary>
        public DataModelImporterResults(DataModelImporterChoices choices)
        {
            Choices = choices;
            GuiTasks = new List<VoidDelegate>();
            this.modelInstanceDataModelsBeingImported = new List<ModelInstanceDataModel>();
        }
    }
}
