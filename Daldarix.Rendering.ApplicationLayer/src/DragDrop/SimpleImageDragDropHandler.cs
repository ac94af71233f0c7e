/*
 * Opens a dropped image file as a document. BeginDrag stores the FileDrop paths, UpdateDrag
 * reports Link only if paths were found, and ExecuteDrop passes the first path to the document
 * manager. CanHandleFile accepts a path by its lowercased extension, while CanHandleDataObject and
 * CanHandleFiles always return false, so this handler refuses multi-file checks and non-file data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Rendering.ApplicationLayer.Controllers;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    using System.Collections.Generic;
    using System.IO;

    public class SimpleImageDragDropHandler : IDragDropHandler
    {
        /// <summary>
        /// Set by BeginDrag and left in place by EndDrag, so it keeps the last drag's paths until
        /// the next BeginDrag.
        /// </summary>
        private string[] files;
        private readonly IDocumentManager documentManager;

        public SimpleImageDragDropHandler(IDocumentManager documentManager)
        {
            this.documentManager = documentManager;
        }

        public bool CanHandleDataObject(IDataObject dataObject)
        {
            return false;
        }

        public bool CanHandleFile(string file)
        {
            string fileExtension = Path.GetExtension(file);
            // Path.GetExtension returns an empty string for a name without an extension, so both
            // cases are rejected here.
            if (fileExtension == null || string.IsNullOrEmpty(fileExtension))
            {
                return false;
            }

            // Example: "Photo.JPG" gives ".jpg" and is accepted; "scan.gif" gives ".gif" and is
            // rejected.
            return allowedExtensions.Contains(fileExtension.ToLowerInvariant());
        }

        public bool CanHandleFiles(string[] files)
        {
            return false;
        }

        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            files = dataObject.GetData(DataFormats.FileDrop, true) as string[];
            // Returns Link even when the cast yields null; UpdateDrag then reports None for that
            // drag.
            return DragDropEffects.Link;
        }

        public DragDropEffects UpdateDrag(Point point)
        {
            return this.UpdateDrag();
        }

        public DragDropEffects UpdateDrag()
        {
            if (files == null)
            {
                return DragDropEffects.None;
            }

            return DragDropEffects.Link;
        }

        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            this.ExecuteDrop();
        }

        public void ExecuteDrop()
        {
            if (files == null)
            {
                return;
            }

            // Only files[0] is opened; any further paths are ignored.
            this.documentManager.OpenFile(new DataModelImporterOptions(files[0]));
        }

        public void EndDrag()
        {
        }

        /// <summary>
        /// Entries are lowercase and include the leading dot, matching the form of the lowercased
        /// Path.GetExtension result.
        /// </summary>
        private static readonly List<string> allowedExtensions = new List<string>
        {
            ".jpg",   // jpeg extension
            ".jpeg",  // jpeg extension
            ".png",   // png extension
            ".tif",   // tiff extension
            ".tiff",  // tiff extension
            ".tga",
            ".dds",
            ".hdr",
            ".bmp"
        };
    }
}
