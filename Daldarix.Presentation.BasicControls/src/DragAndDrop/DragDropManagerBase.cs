/*
 * Routes WPF drag-and-drop on one view to the first registered handler that accepts the dragged
 * data. SetView moves AllowDrop and the four drag subscriptions from the old view to the new one.
 * DragEnter picks a handler, by file paths for file drops or by the data object otherwise.
 * DragOver passes the position to that handler, and Drop executes and then ends the drag.
 * DragLeave is deferred by one dispatcher pass and ends the drag only if no enter or over arrived
 * in between, so a leave that is at once followed by another drag event keeps the current handler.
 */
using Daldarix.Common.Interfaces.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Daldarix.Presentation.BasicControls.DragAndDrop
{
    public class DragDropManagerBase
    {
        /// <summary>
        /// Order matters: the first handler whose check accepts the data wins.
        /// </summary>
        protected readonly IList<IDragDropHandler> dragDropHandlers = new List<IDragDropHandler>();
        private FrameworkElement view;
        /// <summary>
        /// Chosen on DragEnter and cleared by EndDrag; null means every drag event reports
        /// DragDropEffects.None.
        /// </summary>
        private IDragDropHandler currentDragDropHandler;
        /// <summary>
        /// Set by enter and over and cleared by leave; the deferred leave check reads it to see
        /// whether the drag came back.
        /// </summary>
        private bool dragInProgress;

        protected FrameworkElement View
        {
            get
            {
                return view;
            }

            set
            {
                view = value;
            }
        }

        protected IDragDropHandler CurrentDragDropHandler
        {
            get
            {
                return currentDragDropHandler;
            }

            set
            {
                currentDragDropHandler = value;
            }
        }

        protected IList<IDragDropHandler> DragDropHandlers
        {
            get
            {
                return dragDropHandlers;
            }
        }

        public void SetView(FrameworkElement aView)
        {
            // The old view stops accepting drops and loses its handlers, so only one view at a
            // time feeds this manager.
            if (View != null)
            {
                View.AllowDrop = false;
                View.DragEnter -= ViewDragEnter;
                View.DragOver -= ViewDragOver;
                View.Drop -= ViewDrop;
                View.DragLeave -= ViewDragLeave;
            }

            View = aView;

            if (View != null)
            {
                View.AllowDrop = true;
                View.DragEnter += ViewDragEnter;
                View.DragOver += ViewDragOver;
                View.Drop += ViewDrop;
                View.DragLeave += ViewDragLeave;
            }
        }

        /// <summary>
        /// Virtual so a subclass can measure the position against another element; by default it is
        /// relative to View.
        /// </summary>
        protected virtual Point GetDragPosition(DragEventArgs e) => e.GetPosition(View);

        private void ViewDragEnter(object sender, DragEventArgs e)
        {
            var dataObject = e.Data;

            if (dataObject.GetDataPresent(DataFormats.FileDrop))
            {
                // Paths come as a string array; when that is missing or empty, the same format is
                // retried as file view models.
                var filePaths = dataObject.GetData(DataFormats.FileDrop, true) as string[];

                if (filePaths == null || filePaths.Length == 0)
                {
                    var fileViewModels = dataObject.GetData(DataFormats.FileDrop, true) as IFileViewModel[];

                    if (fileViewModels == null || fileViewModels.Length == 0)
                    {
                        return;
                    }

                    // One file is checked with CanHandleFile on its path, several with
                    // CanHandleFiles on all paths; if none accepts, the handler becomes null.
                    CurrentDragDropHandler = fileViewModels.Length == 1 ? DragDropHandlers.FirstOrDefault(x => x.CanHandleFile(fileViewModels[0].FullPath)) : DragDropHandlers.FirstOrDefault(x => x.CanHandleFiles(fileViewModels.Select(file => file.FullPath).ToArray()));
                }
                else
                {
                    CurrentDragDropHandler = filePaths.Length == 1 ? DragDropHandlers.FirstOrDefault(x => x.CanHandleFile(filePaths[0])) : DragDropHandlers.FirstOrDefault(x => x.CanHandleFiles(filePaths));
                }
            }
            else
            {
                var canHandleDataObjectDragDropHandler = DragDropHandlers.FirstOrDefault(x => x.CanHandleDataObject(dataObject));

                if (canHandleDataObjectDragDropHandler != null)
                {
                    CurrentDragDropHandler = canHandleDataObjectDragDropHandler;
                }
            }

            dragInProgress = true;
            // The chosen handler's BeginDrag decides the allowed effects.
            e.Effects = CurrentDragDropHandler == null ? DragDropEffects.None : CurrentDragDropHandler.BeginDrag(dataObject);

            e.Handled = true;
        }

        private void ViewDragOver(object sender, DragEventArgs e)
        {
            dragInProgress = true;

            Point dragPosition = GetDragPosition(e);

            e.Effects = CurrentDragDropHandler == null ? DragDropEffects.None : CurrentDragDropHandler.UpdateDrag(dragPosition);

            e.Handled = true;
        }

        private void ViewDrop(object sender, DragEventArgs e)
        {
            ExecuteDrop(e);

            EndDrag();

            e.Handled = true;
        }

        private void ActualDragLeave(object sender, DragEventArgs e)
        {
            EndDrag();
            e.Handled = true;
        }

        private void ViewDragLeave(object sender, DragEventArgs e)
        {
            dragInProgress = false;
            // The check runs only after the events already queued, so a DragEnter or DragOver that
            // follows sets dragInProgress back to true and cancels ending the drag.
            View.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    if (!dragInProgress)
                    {
                        ActualDragLeave(sender, e);
                    }
                }));
        }

        private void ExecuteDrop(DragEventArgs e)
        {
            Point dragPosition = GetDragPosition(e);

            if (CurrentDragDropHandler != null)
            {
                CurrentDragDropHandler.ExecuteDrop(e, dragPosition);
            }
        }

        /// <summary>
        /// Does nothing when no handler is active; otherwise it tells the handler, then drops it so
        /// the next DragEnter chooses again.
        /// </summary>
        protected virtual void EndDrag()
        {
            if (CurrentDragDropHandler == null)
            {
                return;
            }

            CurrentDragDropHandler.EndDrag();
            CurrentDragDropHandler = null;
        }
    }
}
