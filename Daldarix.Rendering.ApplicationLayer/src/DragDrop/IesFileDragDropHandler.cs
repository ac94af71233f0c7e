/*
 * Creates an IES light at the drop point from a single .ies file. The file comes either as a local
 * path or as a web file view model whose local copy already exists. BeginDrag keeps whichever
 * source arrived, and ExecuteDrop passes its path and the drop point to the environment manager
 * together with a viewport adapter over the draw control. EndDrag clears both sources.
 * CanHandleFile accepts .ies files only when the product settings report light support.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls.DragAndDrop;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Manipulate.Controls;
using Daldarix.LorbeTra.Manipulate.Manage;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    [Obfuscation(Exclude = true)]
    public class IesFileDragDropHandler : IDragDropHandler
    {
        /// <summary>
        /// Compared after lowercasing in CanHandleFile, so ".IES" also matches.
        /// </summary>
        private static readonly List<string> AllowedExtensions = new List<string>
        {
            ".ies"
        };
        private readonly ViewportViewModel viewportViewModel;
        private readonly IEnvironmentManager environmentManager;
        private readonly DrawControlController drawControlController;
        private readonly IComposerProductSettings productSettings;

        /// <summary>
        /// A dropped disk path; ExecuteDrop prefers it over dragIesFile when both are set.
        /// </summary>
        private string localDragIesPath;
        private IWebFileViewModel dragIesFile;

        public IesFileDragDropHandler(
            ViewportViewModel viewportViewModel,
            IEnvironmentManager environmentManager,
            DrawControlController drawControlController,
            IComposerProductSettings productSettings)
        {
            this.viewportViewModel = viewportViewModel;
            this.environmentManager = environmentManager;
            this.drawControlController = drawControlController;
            this.productSettings = productSettings;
        }

        public bool CanHandleDataObject(IDataObject dataObject)
        {
            // Data objects are never handled; IES drops come only as files.
            return false;
        }

        public bool CanHandleFile(string filename)
        {
            // The feature setting is checked first, so without light support the extension is
            // never inspected.
            if (!this.productSettings.FeatureSettings.SupportsLights)
            {
                return false;
            }
            var ext = Path.GetExtension(filename);
            return !string.IsNullOrEmpty(ext) && AllowedExtensions.Contains(ext.ToLowerInvariant());
        }

        public bool CanHandleFiles(string[] files)
        {
            // Multiple-file drops are refused; only the single-file check can accept.
            return false;
        }

        public DragDropEffects BeginDrag(IDataObject dataObject)
        {
            // Both sources are reset so only this drag's file reaches ExecuteDrop.
            this.localDragIesPath = null;
            this.dragIesFile = null;

            var files = dataObject.GetData(DataFormats.FileDrop, true);
            var paths = files as string[];
            // Exactly one path is required, and its extension is not checked here. Two paths fall
            // through, fail the view model cast, and answer None.
            if (paths != null && paths.Length == 1)
            {
                this.localDragIesPath = paths[0];
                this.viewportViewModel.IsActiveDropTarget = true;
                this.viewportViewModel.DropContents = Path.GetFileName(localDragIesPath);
                return DragDropEffects.Link;
            }

            var filevms = files as IFileViewModel[];
            if (filevms != null && filevms.Length == 1)
            {
                this.dragIesFile = filevms[0] as IWebFileViewModel;
                // A view model that is not a web file gives None.
                if (this.dragIesFile != null)
                {
                    // A web file still downloading shows an asset notification and refuses the
                    // drag.
                    if (dragIesFile.IsDownloading)
                    {
                        viewportViewModel.Context.Get<INotifications>().Show(
                            ApplicationLayerResource.PAL_Asset_Download,
                            NotificationButtons.OK,
                            NotificationTypes.AssetInformation);
                        return DragDropEffects.None;
                    }

                    // Only the target flag and contents are set here; this handler leaves the mask
                    // and drop caption alone.
                    this.viewportViewModel.IsActiveDropTarget = true;
                    this.viewportViewModel.DropContents = dragIesFile.ParsingName;
                    return DragDropEffects.Link;
                }
            }

            return DragDropEffects.None;
        }

        public DragDropEffects UpdateDrag(Point point)
        {
            // Every move answers Link, wherever the pointer is.
            return DragDropEffects.Link;
        }

        /// <summary>
        /// A local path or the local copy of a web file accepted in BeginDrag reaches the light
        /// manager.
        /// </summary>
        public void ExecuteDrop(DragEventArgs e, Point point)
        {
            // A fresh adapter over the draw control is built for each drop. The point is passed on
            // unchanged, in the control's coordinates.
            var adapter = new ControlToViewPortAdapter(this.drawControlController.DrawControl);
            if (!string.IsNullOrEmpty(this.localDragIesPath) && File.Exists(this.localDragIesPath))
            {
                this.environmentManager.NewIesLightFromPath(adapter, this.localDragIesPath, point);
            }
            else if (this.dragIesFile != null && File.Exists(this.dragIesFile.FullLocalPath))
            {
                // Used only when no valid local path was given, and only if the web file's local
                // copy exists. Otherwise the drop does nothing.
                this.environmentManager.NewIesLightFromPath(adapter, this.dragIesFile.FullLocalPath, point);
            }
        }

        public void EndDrag()
        {
            // Both sources are cleared so a later drop cannot reuse this drag's file.
            this.localDragIesPath = null;
            this.dragIesFile = null;
        }
    }
}
