/*
 * Accepts dragged project package files and passes a single dropped file to the queue controller.
 * CanHandleDataObject checks the extension of every dropped path. BeginDrag caches the dropped
 * path array in a field, and ExecuteDrop later reads that array, so BeginDrag must run before
 * ExecuteDrop. A drop of more than one file is ignored.
 */
using System.Windows;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Queue.ApplicationLayer.Interfaces;

namespace Daldarix.Queue.ApplicationLayer
{
    public class ProjectDragDropHandler : IDragDropHandler
    {
        private string[] files;
        private readonly IQueueApplicationController queueApplicationController;

        public ProjectDragDropHandler(IQueueApplicationController queueApplicationController)
        {
            this.queueApplicationController = queueApplicationController;
        }

        public bool CanHandleFile(string file)
        {
            return DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(file);
        }

        /// <summary>
        /// Returns true only when every path passes CanHandleFile; an empty array has nothing to
        /// reject, so it returns true.
        /// </summary>
        public bool CanHandleFiles(string[] files)
        {
            foreach (var file in files)
            {
                if (!CanHandleFile(file))
                    return false;
            }

            return true;
        }

        public bool CanHandleDataObject(IDataObject dataObject)
        {
            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                var droppedFiles = dataObject.GetData(DataFormats.FileDrop, true) as string[];
                return CanHandleFiles(droppedFiles);
            }

            return false;
        }

        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            // Caches the dropped paths for ExecuteDrop; Link is reported here and in UpdateDrag
            // whatever the pointer position.
            files = dataObject.GetData(DataFormats.FileDrop, true) as string[];
            return DragDropEffects.Link;
        }

        public DragDropEffects UpdateDrag(Point point)
        {
            return DragDropEffects.Link;
        }

        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            // Only a drop of exactly one file is queued: two packages dropped together pass
            // CanHandleFiles, but nothing is added, and an empty array is skipped the same way.
            if (files.Length != 1)
                return;

            queueApplicationController.AddProjectFileToQueue(files[0]);
        }

        public void EndDrag()
        {
        }
    }
}
