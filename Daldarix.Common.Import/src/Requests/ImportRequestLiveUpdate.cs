using System;
using System.Collections.Generic;

using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.ViewModels;
using IImportSettingsViewModel = Daldarix.Common.DataModel.ViewModels.IImportSettingsViewModel;

namespace Daldarix.Common.Import.Requests
{
	/// <summary>
	/// Request for applying a live update from an import file; the session and data store provider
	/// are fixed at construction, while the other members are filled in by whoever handles the
	/// request.
	/// </summary>
	public class ImportRequestLiveUpdate : ImportRequest
	{
		//these are references to external items passed in
		private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider = null;
		/// <summary>
		/// Readonly and exposed only through getters, so a handler cannot swap the session or
		/// provider after construction.
		/// </summary>
		private readonly IImportSession importSession = null;

		//these are items created outside but we are not passing in the reference
		//these are 'inputs'
		private readonly Uri importFileUri = null;
		//end 'input'

		//these are 'extracted' members
        public IUndoRedoManager UndoRedoManager { get; set; }
		/// <summary>
		/// These settable members start out null and stay null until a caller assigns them, so any
		/// consumer must set them before use.
		/// </summary>
		public IDataProvider DataProvider { get; set; }
		public IProjectPackageDataStoreProvider ProjectPackageDataStoreProvider { get { return projectPackageDataStoreProvider; } }
        public IModelInstanceDataModel Model { get; set; }
		public List<IModelSetDataModel> ModelSets { get; set; }
        public IImportSettingsViewModel ImportSettingsViewModel { get; set; }
        public IImportSession ImportSession { get { return importSession; } }
        public IAssetWrapperBuilder AssetWrapperBuilder { get; set; }
		//end 'extracted'

		public ImportRequestLiveUpdate(IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IImportSession importSession, Uri importFileUri)
		{
			this.importSession = importSession;
			this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
			this.importFileUri = importFileUri;
		}

		/// <summary>
		/// Human Readable description, like, "Importing translation" / DESIGN NOTE: This could also include an ID that can link to language specific text
		/// </summary>
		public override string OperationDescription
		{
			get
			{
				return "Processing Live Update";
			}
		}

        /// <summary>
        /// Returns the file URI given to the constructor, which may be null if none was passed.
        /// </summary>
        public Uri Uri
        {
            get { return importFileUri; }
        }
    }
}
