/*
 * Imports files into the current project, taking them from the command parameter or from a file
 * dialog. Each path is classified either as a project package or as a model format the import data
 * source manager can load, and anything else is silently dropped. Packages and models cannot be
 * mixed in one request. Model files go to the data model importer in one batch, while each package
 * is merged into the current project through its own progress job. The dialog's folder and filter
 * are saved in the user settings for the next time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Helpers;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Project;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.ObjectPanarchy.Panarchy;
using File = System.IO.File;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    public class ImportCommandExecutor
    {
        private readonly IDataModelImporter dataModelImporter;
        private readonly IFileDialogManager fileDialogManager;
        private readonly IProjectCurrents projectCurrents;
        private readonly ProjectAssimilationManager projectAssimilationManager;
        private readonly IImportDataSourceManager importDataSourceManager;
        private readonly IProgressManager progressManager;
        private readonly ISlowFrameManager slowFrameManager;
        private readonly IUserWarnings userWarnings;
        private readonly IUserSettings userSettings;

        public ImportCommandExecutor(IFileDialogManager fileDialogManager,
                                     IDataModelImporter dataModelImporter,
                                     IProjectCurrents projectCurrents,
                                     ProjectAssimilationManager projectAssimilationManager,
                                     IImportDataSourceManager importDataSourceManager,
                                     IProgressManager progressManager,
                                     ISlowFrameManager slowFrameManager,
                                     IUserWarnings userWarnings,
                                     IUserSettings userSettings)
        {
            this.fileDialogManager = fileDialogManager;
            this.progressManager = progressManager;
            this.importDataSourceManager = importDataSourceManager;
            this.projectAssimilationManager = projectAssimilationManager;
            this.projectCurrents = projectCurrents;
            this.dataModelImporter = dataModelImporter;
            this.slowFrameManager = slowFrameManager;
            this.userWarnings = userWarnings;
            this.userSettings = userSettings;
        }

        #region Helpers

        /// <summary>
        /// Returns null when the user cancels, which ExecuteImport treats as "do nothing".
        /// </summary>
        private IEnumerable<string> AskUserForModelFile()
        {
            if (fileDialogManager.ImportFileDialog.ShowDialog(fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }

            // One chained assignment stores the chosen folder both in the dialog, for its next
            // opening, and in the user settings, so that it persists.
            userSettings.LastImportedDocumentPath = fileDialogManager.ImportFileDialog.InitialDirectory = Path.GetDirectoryName(fileDialogManager.ImportFileDialog.FileName);
            userSettings.LastImportedDocumentFilterIndex = fileDialogManager.ImportFileDialog.FilterIndex;
            // Returns every selected path, so a multi-selection is imported in a single command.
            return fileDialogManager.ImportFileDialog.FileNames;
        }
        #endregion

        #region Import

        /// <summary>
        /// Import is always available; unlike the export handlers, this one leaves the event
        /// unhandled.
        /// </summary>
        public void CanExecuteImport(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public void ExecuteImport(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<string> files;
            // A single path is wrapped in a one-element list, and a sequence of paths is used as
            // is. Only when neither kind of parameter is given is the user asked, which lets
            // callers such as drag and drop pass files directly.
            if (e.Parameter is string)
            {
                files = new List<string> {(string) e.Parameter};
            }
            else if (e.Parameter is IEnumerable<string>)
            {
                files = (IEnumerable<string>) e.Parameter;
            }
            else
            {
                files = AskUserForModelFile();
            }

            // A cancelled dialog returns before the event is marked handled.
            if (files == null)
            {
                return;
            }

            e.Handled = true;

            List<string> daldarixFiles = new List<string>();
            List<string> modelFiles = new List<string>();
            // The package extension is tested first, so a package path is never treated as a model
            // even if a loader claims it. Paths matching neither test are dropped without a
            // message, and if all are dropped the method simply does nothing.
            foreach (string file in files)
            {
                if (DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(file))
                {
                    daldarixFiles.Add(file);
                }
                else if (importDataSourceManager.FileLoadSupportInfo.SupportsFilePath(file))
                {
                    modelFiles.Add(file);
                }
            }

            // A mix, for example one package and two models, is refused as a whole, and nothing is
            // imported.
            if (daldarixFiles.Count > 0 && modelFiles.Count > 0)
            {
                MessageBox.Show(ApplicationLayerResource.ICE_Models_and_Project_Files_must_Message);
                return;
            }

            // All model files go to the importer in one call, with the current project and the
            // slow frame manager passed through the options.
            if (modelFiles.Count > 0)
            {
                DataModelImporterOptions importOptions = new DataModelImporterOptions
                                                         {
                                                             ProjectCurrents = projectCurrents,
                                                             SlowFrameManager = slowFrameManager
                                                         };
                importOptions.SetSourceFilenames(modelFiles);

                dataModelImporter.Import(importOptions);
                return;
            }

            if (daldarixFiles.Count > 0)
            {
                // Each package is assimilated on its own progress job: every source item is taken
                // and merged into the current project, never replacing it.
                foreach (string file in daldarixFiles)
                {
                    using (IProgressState progressController = progressManager.CreateJob(ApplicationLayerResource.DM_Assimilating_project_file_ProgressState))
                    {
                        OperationResult assimilationResult = projectAssimilationManager.AssimilateProject(
                            file,
                            ProjectAssimilationManager.SourceMode.All,
                            ProjectAssimilationManager.TargetMode.MergeIntoCurrents,
                            projectCurrents,
                            progressController);
                        // The assimilation result is invoked right away, inside the job's using
                        // block, before the next package starts.
                        assimilationResult.Invoke();
                    }
                }
                return;
            }
        }

        #endregion
    }
}
