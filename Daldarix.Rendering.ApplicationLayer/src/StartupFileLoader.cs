/*
 * Opens the files named on the command line at startup. The first file with a project package
 * extension is opened as the project. Existing files that the importer supports are then imported
 * into that project, or into a new project if no project was opened. When the
 * 3dcc_demo_svpj_output option is present, the run opens the project, imports, saves to the named
 * file, and ends the process. It exits with code 601, 602, 603 or 604 on failure, and 666 on
 * success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.System;
using System.IO;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Rendering.ApplicationLayer.Controllers;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class StartupFileLoader : IStartupFileLoader
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly IDataModelImporter dataModelImporter;
        private readonly IDocumentManager documentManager;
        private readonly ICommandLine commandLine;

        /// <summary>
        /// Set from 3dcc_demo_svpj_output when that option is present; once set, it stays for later
        /// calls and for the import handler.
        /// </summary>
        private string demo3dccOutFilename;

        public StartupFileLoader(IDataModelImporter dataModelImporter, IDocumentManager documentManager, ICommandLine commandLine)
        {
            this.documentManager = documentManager;
            this.dataModelImporter = dataModelImporter;
            this.commandLine = commandLine;
        }

        /// <summary>
        /// The files named on the command line: the default arguments, then those of the import option.
        /// </summary>
        public IEnumerable<string> FilesToLoad
        {
            get
            {
                return (commandLine.GetDefaultOption() ?? new List<string>()).Concat(commandLine.GetOption("import") ?? new List<string>());
            }
        }

        /// <summary>
        /// Loads the command line's files, with the import settings dialog unless the command line suppresses it.
        /// </summary>
        public void LoadFiles()
        {
            // The dialog is shown only when suppress_import_dialog is absent, and no custom
            // settings XML is passed.
            LoadFiles(FilesToLoad.ToList(), commandLine.GetOption("suppress_import_dialog") == null, null);
        }

        public void LoadFiles(ICollection<string> filenames, bool showImportSettingsDialog, Uri customImportSettingsXml)
        {
            // GetOption returns null when the option is absent, which turns the output mode off.
            var demo3dccOutArg = commandLine.GetOption("3dcc_demo_svpj_output");
            if (demo3dccOutArg != null)
            {
                Log.Info("3dcc_demo_svpj_output option specified");

                if (demo3dccOutArg.Count != 1)
                {
                    Log.Error("Invalid number of args for 3dcc_demo_svpj_output. Expected 1, was " + demo3dccOutArg.Count);
                    Log.Info("Exiting (601)");
                    // Environment.Exit ends the process, so nothing after it runs.
                    Environment.Exit(601);
                }

                demo3dccOutFilename = demo3dccOutArg.First();
            }

            bool threeDccImportSucceeded = false;
            // Only the first matching path is opened. The flag is set before the open, so later
            // package paths are passed over even if that open fails.
            foreach(var projectPath in filenames.Where(DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension))
            {
                if (!threeDccImportSucceeded)
                {
                    threeDccImportSucceeded = true; // this essentially means we call this code only for the first source project

                    Log.Info("Loading project: " + projectPath);

                    if (demo3dccOutFilename != null)
                    {
                        try
                        {
                            documentManager.OpenProjectFor3dcc(projectPath);
                        }
                        catch (Exception e)
                        {
                            Log.Error("Could not open project file: " + projectPath, e);

                            Log.Info("Exiting (602)");
                            Environment.Exit(602);
                        }
                    }
                    else
                    {
                        documentManager.OpenProject(projectPath);
                    }
                }
            }

            // Project paths also pass through this filter and are imported only if the importer
            // supports them. Full paths are needed because new Uri throws on a relative path.
            var modelPaths = filenames
                                .Where(filename => dataModelImporter.FileLoadSupportInfo.SupportsFilePath(filename)) // exclude unsupported files
                                .Where(File.Exists)
                                .Select(Path.GetFullPath)
                                .ToList();

            if (modelPaths.Count > 0)
            {
                // Aggregate is safe here because the list is not empty.
                Log.Info("Launching import for files: " + modelPaths.Aggregate((a, b) => a + ", " + b));

                DataModelImporterOptions options = new DataModelImporterOptions
                {
                    SourceUris = modelPaths.Select(modelFilePath => new Uri(modelFilePath)).ToList(),
                    ShowImportSettingsDialog = showImportSettingsDialog,
                    CustomImportSettingsDataXml = customImportSettingsXml
                };

                // When a project was opened, models are imported into it, and the handler below
                // finishes the output mode. Otherwise a new project is built from the models.
                if (threeDccImportSucceeded) // load project with models
                {
                    dataModelImporter.ImportFinished += DataModelImporter_ImportFinished;
                    dataModelImporter.Import(options);
                }
                else
                {
                    documentManager.NewProjectWithModelFiles(options);
                }
            }
            else if (demo3dccOutFilename != null)
            {
                Log.Error("The specified CAD files to import don't exist / are not supported!");
                // The count check avoids Aggregate, which throws on an empty sequence.
                Log.Error("All input files were: " + (filenames.Count == 0 ? "(nothing)" : filenames.Aggregate((a, b) => a + ", " + b)));

                Log.Error("Import has failed, will NOT save a SVPJ!");
                Log.Info("Exiting (603)");
                Environment.Exit(603);
            }
        }

        /// <summary>
        /// The handler unsubscribes first, so each import runs it once. In output mode, a failed
        /// import exits with 603, a failed save with 604, and success with 666.
        /// </summary>
        private void DataModelImporter_ImportFinished(object sender, DataModelImportFinishedEventArgs e)
        {
            Log.Info("Import finished.");

            dataModelImporter.ImportFinished -= DataModelImporter_ImportFinished;

            if (demo3dccOutFilename != null)
            {
                if (e.ImportFailed)
                {
                    Log.Error("Import has failed, will NOT save a SVPJ!");
                    Log.Info("Exiting (603)");
                    // Exit does not return, so a failed import never reaches the save.
                    Environment.Exit(603);
                }

                try
                {
                    documentManager.SaveProjectAsFor3dcc(demo3dccOutFilename);
                }
                catch (Exception err)
                {
                    Log.Error("Could not save SVPJ file: " + demo3dccOutFilename, err);

                    Log.Info("Exiting (604)");
                    Environment.Exit(604);
                }

                Log.Info("Successfully saved SVPJ file: " + demo3dccOutFilename);

                Log.Info("Exiting (666)");
                Environment.Exit(666);
            }
        }
    }
}
