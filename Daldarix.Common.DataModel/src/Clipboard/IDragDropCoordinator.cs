/*
 * Declares shared drag state: a drag starts with data models from a view context or with file
 * paths, and DoneDragging ends it. The properties expose what is being dragged and whether a drag
 * is active.
 */
using System.Collections.Generic;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Contexts;

namespace Daldarix.Common.DataModel.Clipboard
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IDragDropCoordinator
    {
        void DragDataModels(IViewBaseContext viewContext, IEnumerable<IBaseDataModel> dataModels);
        void DragFiles(IEnumerable<string> files);

        void DoneDragging();

        IViewBaseContext SourceViewContext { get; }
        IList<IBaseDataModel> DraggedDataModels { get; }
        IList<string> DraggedFiles { get; }

        bool IsActive { get; }

        void PrintDropData(IDataObject dataObject);

    }

}
