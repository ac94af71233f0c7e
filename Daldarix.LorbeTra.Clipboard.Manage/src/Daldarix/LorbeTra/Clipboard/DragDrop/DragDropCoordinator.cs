/*
 * Holds the state of one drag operation at a time, either a set of data models with the view
 * context they came from or a list of file paths, so that drop targets can read what is being
 * dragged. DragDataModels or DragFiles starts a drag and sets the active flag, DoneDragging clears
 * everything and resets that flag, and a second start before DoneDragging throws. The read-only
 * properties expose the current contents between those calls. PrintDropData is separate from that
 * state and writes the formats and contents of a WPF IDataObject to the debug console.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace Daldarix.LorbeTra.Clipboard.DragDrop
{
    /// <summary> Drag-And-Drop coordinator class for tree views.</summary>
    public class DragDropCoordinator : Common.DataModel.Clipboard.IDragDropCoordinator
    {
        /// <summary>
        /// Set by either start method and cleared only by DoneDragging; it is what blocks a second
        /// drag from starting over a running one.
        /// </summary>
        private bool active;
        /// <summary>
        /// Both lists are single instances that are cleared and refilled rather than replaced, so
        /// read-only views handed out earlier reflect later changes.
        /// </summary>
        private readonly List<Common.DataModel.DataModels.IBaseDataModel> draggedDataModels = new List<Common.DataModel.DataModels.IBaseDataModel>();
        private readonly List<string> draggedFiles = new List<string>();
        private Common.Interfaces.Contexts.IViewBaseContext sourceViewContext;

        #region IDragDropCoordinator Members

        public void DragDataModels(Common.Interfaces.Contexts.IViewBaseContext viewContext, IEnumerable<Common.DataModel.DataModels.IBaseDataModel> dataModels)
        {
            // Checked before any field is touched, so a rejected call leaves the running drag's
            // context and items intact.
            if (active)
                throw new ApplicationException("DragDropCoordinator is already active");

            sourceViewContext = viewContext;

            // The items are copied into the internal list, so the caller's sequence is enumerated
            // once and the stored items are held in this class's own list.
            draggedDataModels.Clear();
            foreach (Common.DataModel.DataModels.IBaseDataModel dataModel in dataModels)
                draggedDataModels.Add(dataModel);

            active = true;
        }


        /// <summary>
        /// Fills only the file list and sets the active flag; the source context and model list
        /// keep whatever they held, which after DoneDragging is null and empty.
        /// </summary>
        public void DragFiles(IEnumerable<string> files)
        {
            if (active)
                throw new ApplicationException("DragDropCoordinator is already active");
            draggedFiles.Clear();
            foreach (string file in files)
                draggedFiles.Add(file);

            active = true;
        }


        /// <summary>
        /// Can also be called when no drag is active; it just resets all four fields again.
        /// </summary>
        public void DoneDragging()
        {
            active = false;

            sourceViewContext = null;
            draggedDataModels.Clear();
            draggedFiles.Clear();
        }


        public Common.Interfaces.Contexts.IViewBaseContext SourceViewContext
        {
            get
            {
                return sourceViewContext;
            }
        }

        public IList<Common.DataModel.DataModels.IBaseDataModel> DraggedDataModels
        {
            get
            {
                // AsReadOnly wraps the live list instead of copying it, so a view taken during a
                // drag becomes empty once DoneDragging clears the list.
                return draggedDataModels.AsReadOnly();
            }
        }

        public IList<string> DraggedFiles
        {
            get
            {
                return draggedFiles.AsReadOnly();
            }
        }

        public bool IsActive
        {
            get { return active; }
        }

        #endregion

        /// <summary>
        /// For each format the data object reports, writes the format name indented by two spaces
        /// and then its contents indented by four: file-name arrays one path per line, a
        /// ListViewItem with its Tag when set, each data model with its Name, each ArrayList entry,
        /// and for any other format its ToString when the data is not null.
        /// </summary>
        public void PrintDropData(IDataObject dataObject)
        {
            foreach (string format in dataObject.GetFormats())
            {
                switch (format)
                {
                    case "FileDrop":
                    case "FileNameW":
                    case "FileName":
                        Common.Base.Diagnostics.ConsoleOutput.Debug("  " + format + ":");
                        // The three file formats are all read as string arrays, so every path is
                        // printed on its own line.
                        var fileDropData = (string[])dataObject.GetData(format);
                        for (int i = 0; i < fileDropData.Length; ++i)
                        {
                            string filename = fileDropData[i];
                            Common.Base.Diagnostics.ConsoleOutput.Debug("    " + filename);
                        }
                        break;

                    case "ListViewItem":
                        Common.Base.Diagnostics.ConsoleOutput.Debug("  " + format + ":");
                        var dataModelTreeNode = (ListViewItem)dataObject.GetData(format);
                        if (dataModelTreeNode.Tag != null)
                            Common.Base.Diagnostics.ConsoleOutput.Debug("    " + dataModelTreeNode?.ToString() + " - Tag=" + dataModelTreeNode.Tag);
                        else
                            Common.Base.Diagnostics.ConsoleOutput.Debug("    " + dataModelTreeNode);
                        break;


                    case "BaseDataModelList":
                        Common.Base.Diagnostics.ConsoleOutput.Debug("  " + format + ":");
                        foreach (Common.DataModel.DataModels.IBaseDataModel dataModel in (List<Common.DataModel.DataModels.IBaseDataModel>)dataObject.GetData(format))
                            Common.Base.Diagnostics.ConsoleOutput.Debug("    " + dataModel?.ToString() + " - " + dataModel.Name);
                        break;

                    case "System.Collections.ArrayList":
                        Common.Base.Diagnostics.ConsoleOutput.Debug("  " + format + ":");
                        foreach (var treeViewItem in (System.Collections.ArrayList)dataObject.GetData(format))
                            Common.Base.Diagnostics.ConsoleOutput.Debug("    " + treeViewItem);
                        break;

                    default:
                        Common.Base.Diagnostics.ConsoleOutput.Debug("  " + format + ":");
                        object data = dataObject.GetData(format);
                        if (data != null)
                            Common.Base.Diagnostics.ConsoleOutput.Debug("    " + data?.ToString());
                        break;
                }
            }
        }
    }

}
