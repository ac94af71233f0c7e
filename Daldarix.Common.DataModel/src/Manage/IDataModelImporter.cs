/*
 * Declares a data model importer that raises ImportStarted and ImportFinished and reports its
 * supported file load info. It imports from options, and an overload also takes a list of web file
 * view models.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Common.DataModel.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IDataModelImporter
    {
        event EventHandler<EventArgs> ImportStarted;
        event EventHandler<DataModelImportFinishedEventArgs> ImportFinished;

        FileSupportInfo FileLoadSupportInfo { get; }

        void Import(DataModelImporterOptions dataModelImporterOptions);

        void Import(DataModelImporterOptions dataModelImporterOptions, IList<IWebFileViewModel> webFiles);

    }
}
