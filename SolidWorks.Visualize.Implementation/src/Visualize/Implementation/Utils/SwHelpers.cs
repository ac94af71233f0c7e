/*
 * Static helpers that connect the running SolidWorks session to the Visualize application. They
 * save the active document in place or as a temporary copy, find the Visualize executable and
 * start it with command-line switches, play and list motion studies, and read appearance data
 * through display-state settings. SaveCurrentModel returns the saved path, or an empty string on
 * failure; LaunchVisualize accepts either, and an empty name starts Visualize with no file
 * argument. Motion-study playback blocks the calling thread until the study stops or reaches its
 * duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Exchange.Common.Types;
using Daldarix.LocalizationResources;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;
using Daldarix.Rendering.ApplicationLayer;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swmotionstudy;
using SolidWorks.Visualize.Implementation.Wrappers;

using DialogResult = System.Windows.Forms.DialogResult;

namespace SolidWorks.Visualize.Implementation.Utils
{
    public static class SwHelpers
    {
        /// <summary>
        /// Feature type names held in a HashSet, so membership tests take constant time and any
        /// repeated entry would be kept only once.
        /// </summary>
        public static readonly HashSet<string> TypesToCheck = new HashSet<string>
        {
            "DerivedCirPattern",
            "DerivedHolePattern",
            "DerivedLPattern",
            "FtrFolder",
            "LocalChainPattern",
            "LocalCirPattern",
            "LocalCurvePattern",
            "LocalLPattern",
            "LocalSketchPattern",
            "MirrorCompFeat"
        };

        /// <summary>
        /// Uses the folder of the current process's main module. If MainModule is null, the null is
        /// passed on and Path.GetDirectoryName returns null. CreateDefaultSwPartAppearance builds
        /// material file paths from this folder.
        /// </summary>
        public static string GetSwInstallDir()
        {
            //For now, we assume that the installation directory is where the S/W app executable is being run from.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
        }

        /// <summary>
        /// The cast to IModelDoc2 makes GetType call the SolidWorks method, which returns a
        /// document-type int, rather than object.GetType.
        /// </summary>
        public static bool IsAssemblyModel(ModelDoc2 model)
        {
            return ((IModelDoc2)model).GetType() == (int)swDocumentTypes_e.swDocASSEMBLY;
        }

        public static bool IsPartModel(ModelDoc2 model)
        {
            return ((IModelDoc2)model).GetType() == (int)swDocumentTypes_e.swDocPART;
        }

        /// <summary>
        /// Returns the path that was written, or an empty string when there is no active document
        /// or the save fails. With toTempFolder, the open document is saved as a copy under the
        /// temp folder; otherwise it is saved in place at its own path.
        /// </summary>
        public static string SaveCurrentModel(ISldWorks swApp, bool toTempFolder = false)
        {
            Log.Info("SaveCurrentModel toTempFolder = " + toTempFolder, new object[0]);
            ModelDoc2 modelDoc2 = swApp.ActiveDoc;
            if (modelDoc2 == null)
            {
                return "";
            }
            ModelDocExtension extension = modelDoc2.Extension;
            string pathName = modelDoc2.GetPathName();
            // A document that was never saved has an empty path. A save-as command is run first,
            // and the path is read again afterwards.
            if (pathName.Length == 0)
            {
                Log.Info("SaveCurrentModel : Unsaved model needs saving first", new object[0]);
                extension.RunCommand(620, "Save As for Visualize");
                pathName = modelDoc2.GetPathName();
            }
            if (toTempFolder)
            {
                string tempPath = Path.GetTempPath();
                string name = modelDoc2.GetTitle();
                string titleExtension = Path.GetExtension(name);
                // When the title has no extension, one is chosen from the document type. A
                // document that is neither an assembly nor a part keeps an empty extension.
                // Example: a part titled "Bracket" becomes <temp>\Bracket_VISUALIZE.SLDPRT.
                if (titleExtension.Length == 0)
                {
                    if (((IModelDoc2)modelDoc2).GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                    {
                        titleExtension = ".SLDASM";
                    }
                    else if (((IModelDoc2)modelDoc2).GetType() == (int)swDocumentTypes_e.swDocPART)
                    {
                        titleExtension = ".SLDPRT";
                    }
                }
                string fileName = Path.GetFileNameWithoutExtension(name) + "_VISUALIZE" + titleExtension;
                pathName = Path.Combine(tempPath, fileName);
                Log.Info("SaveCurrentModel : newTempFile = " + pathName, new object[0]);
            }
            int errors = 0;
            int warnings = 0;
            bool saved;
            if (toTempFolder)
            {
                // The Copy and SaveReferenced flags are OR-ed together, so the referenced files
                // are saved along with the copy at the temp path.
                saved = extension.SaveAs(pathName, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, (int)(swSaveAsOptions_e.swSaveAsOptions_Copy | swSaveAsOptions_e.swSaveAsOptions_SaveReferenced), null, ref errors, ref warnings);
            }
            else
            {
                // The same flags are passed to Save3, which writes to the document's own path. The
                // returned value is therefore the pathName read above.
                saved = modelDoc2.Save3((int)(swSaveAsOptions_e.swSaveAsOptions_Copy | swSaveAsOptions_e.swSaveAsOptions_SaveReferenced), ref errors, ref warnings);
            }
            if (saved)
            {
                return pathName;
            }
            // The error and warning codes filled in by the save call are logged before the user
            // sees the localized failure message.
            Log.Error("SaveCurrentModel : FAILED TO SAVE.  errors = " + errors + " warnings = " + warnings, new object[0]);
            swApp.SendMsgToUser2(Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_SaveFail_Message, 1, 2);
            return "";
        }


        /// <summary>
        /// Returns the cached executable path when one is set. If not, asks the user to browse for
        /// it and stores the choice, so later calls skip the dialog. If the dialog is cancelled,
        /// the result is null.
        /// </summary>
        public static string GetVisualizeExePath()
        {
            string visualizeExePath = VisualizeAddin.VisualizeAddin.VisExe;
            if (visualizeExePath == null)
            {
                FileDialog fileDialog = new OpenFileDialog
                {
                    Title = "Browse for Visualize executable (SLDWORKSVisualize.exe)",
                    InitialDirectory = "C:\\Program Files",
                    Filter = "exe files (*.exe)|*.exe",
                    RestoreDirectory = true
                };
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    string fileName = fileDialog.FileName;
                    VisualizeAddin.VisualizeAddin.VisExe = fileName;
                    visualizeExePath = fileName;
                }
            }
            return visualizeExePath;
        }
        /// <summary>
        /// The executable path is resolved before the file check, so the browse dialog can appear
        /// even when the file turns out to be missing. A non-empty name for a file that does not
        /// exist only shows a message and returns.
        /// </summary>
        public static void LaunchVisualize(string fileNameIn, VisualizeAddin.ImportMode? importModeIn = null)
        {
            string visualizeExePath = GetVisualizeExePath();
            if (!string.IsNullOrEmpty(fileNameIn) && !File.Exists(fileNameIn))
            {
                System.Windows.Forms.MessageBox.Show("The file \"" + fileNameIn + "\" does not exist.", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            string arguments = string.Empty;
            if (!string.IsNullOrEmpty(fileNameIn))
            {
                // The file name is quoted so that paths with spaces stay one argument. Example:
                // "C:\Temp\A_VISUALIZE.SLDASM" --import_with_options for a file that is not a
                // project package.
                arguments = $"\"{fileNameIn}\"";
                if (!DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(fileNameIn))
                {
                    arguments += " --import_with_options";
                }
                // An import mode adds two switches: one suppresses the import dialog, and the
                // other names a settings XML under <AssemblyDirectory>\ImportSettings. For
                // example, AUTOMATIC_FLEXIBLE selects LiveUpdateImportSettings.xml. Any mode not
                // listed falls back to the appearance settings file.
                if (importModeIn.HasValue)
                {
                    string importSettingsPath = Path.Combine(VisualizeAddin.VisualizeAddin.AssemblyDirectory, "ImportSettings");
                    switch (importModeIn.Value)
                    {
                        case VisualizeAddin.ImportMode.APPEARANCE_FAST:
                            importSettingsPath = Path.Combine(importSettingsPath, "AppearanceImportSettings.xml");
                            break;
                        case VisualizeAddin.ImportMode.AUTOMATIC_FLEXIBLE:
                            importSettingsPath = Path.Combine(importSettingsPath, "LiveUpdateImportSettings.xml");
                            break;
                        case VisualizeAddin.ImportMode.AUTOMATIC_ANIMATIONS:
                            importSettingsPath = Path.Combine(importSettingsPath, "AutomaticImportSettings.xml");
                            break;
                        default:
                            importSettingsPath = Path.Combine(importSettingsPath, "AppearanceImportSettings.xml");
                            break;
                    }
                    arguments = arguments + " --suppress_import_dialog --override_import_settings_xml \"" + importSettingsPath + "\"";
                }
            }
            // Project packages open as temporary; this check also runs for an empty name, with no
            // file argument in the arguments.
            if (DaldarixFileOperations.ContainsDaldarixProjectPackageFileExtension(fileNameIn))
            {
                arguments += " --open_as_temporary";
            }
            try
            {
                // Any exception from starting the process is logged and shown to the user. This
                // includes a null executable path left by a cancelled browse dialog.
                Process.Start(visualizeExePath, arguments);
            }
            catch (Exception exception)
            {
                Log.Error("Could not read file from disk.", exception);
                System.Windows.Forms.MessageBox.Show("Error: Could not read file from disk. Original error: " + exception.Message);
            }
        }
        /// <summary>
        /// Forces normal play mode, rewinds to time zero, and offers to recalculate results that
        /// are out of date. It then starts playback and waits, and finally restores the play mode
        /// that was saved beforehand.
        /// </summary>
        public static void PlayMotionStudy(ISldWorks SwApp, MotionStudy motionStudyToPlay, bool needTempFileForTranslation = true)
        {
            Log.Info("PlayMotionStudy: " + motionStudyToPlay.Name, new object[0]);
            _ = ((ModelDoc2)SwApp.ActiveDoc).Extension;
            swAnimationPlayMode_e previousPlayMode = (swAnimationPlayMode_e)motionStudyToPlay.PlayMode;
            // Forces play mode 1 for this run; the previous mode is kept in previousPlayMode and put
            // back after the loop.
            motionStudyToPlay.PlayMode = (int)swAnimationPlayMode_e.swAnimationPlayModeNormal;
            motionStudyToPlay.SetTime(0.0);
            int studyType = motionStudyToPlay.StudyType;
            // The user is asked only when the results are out of date. Calculate runs only if the
            // answer is Yes; the && skips the prompt otherwise.
            if (motionStudyToPlay.GetResults(studyType).IsOutOfDate() && SwApp.SendMsgToUser2(Daldarix.LocalizationResources.SldWorksPlugInResources.SldWorksPlugInResources.SWA_Recalculate_Motion_Study_Msg, (int)swMessageBoxIcon_e.swMbQuestion, (int)swMessageBoxBtn_e.swMbYesNo) == (int)swMessageBoxResult_e.swMbHitYes)
            {
                motionStudyToPlay.Calculate();
            }
            Log.Info("PlayMotionStudy: About to enter playback loop", new object[0]);
            // If start the playing manually.
            if (!motionStudyToPlay.IsPlaying)
            {
                motionStudyToPlay.PlayFromStart();
            }
            // Spins on the calling thread until the current time equals the duration or the study
            // reports that it is no longer playing. The method does not return before then.
            while (motionStudyToPlay.GetTime() != motionStudyToPlay.GetDuration() && motionStudyToPlay.IsPlaying)
            {
            }
            Log.Info("PlayMotionStudy: Finished playback loop", new object[0]);
            // The mode captured before playback is put back, so the study's own setting survives
            // the forced normal mode.
            motionStudyToPlay.PlayMode = (int)previousPlayMode;
        }

        /// <summary>
        /// The caller's list is always cleared first, so it ends up empty when there is no active
        /// document. Only studies with a duration greater than zero are added, in the order the
        /// manager returns their names.
        /// </summary>
        public static void GetMotionStudyNames(ISldWorks SwApp, ArrayList motionStudyNames)
        {
            ModelDocExtension modelDocExtension = null;
            MotionStudyManager motionStudyManager = null;
            int motionStudyCount = 0;
            motionStudyNames.Clear();
            if (SwApp.ActiveDoc != null)
            {
                modelDocExtension = ((ModelDoc2)SwApp.ActiveDoc).Extension;
                motionStudyManager = (MotionStudyManager)modelDocExtension.GetMotionStudyManager();
                motionStudyCount = motionStudyManager.GetMotionStudyCount();
                string[] allMotionStudyNames = motionStudyManager.GetMotionStudyNames();
                for (int i = 0; i < motionStudyCount; i++)
                {
                    if (motionStudyManager.GetMotionStudy(allMotionStudyNames[i]).GetDuration() > 0.0)
                    {
                        motionStudyNames.Add(allMotionStudyNames[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing for a null study. The frame rate is read from the study's own properties
        /// and sent as text, together with the study name, in an application command.
        /// PlayMotionStudy then plays the study and blocks until it ends.
        /// </summary>
        public static void PlaybackMotionStudy(ISldWorks SwApp, MotionStudy motionStudyToPlay, int CurrentFrameRate)
        {
            if (motionStudyToPlay != null)
            {
                Log.Info("PlaybackMotionStudy: " + motionStudyToPlay.Name, new object[0]);
                int studyType = motionStudyToPlay.StudyType;
                CurrentFrameRate = motionStudyToPlay.GetProperties(studyType).GetFrameRate();
                string[] commandName = new string[2]
                {
                    motionStudyToPlay.Name,
                    CurrentFrameRate.ToString()
                };
                SwApp.Command(70118, commandName);
                PlayMotionStudy(SwApp, motionStudyToPlay, needTempFileForTranslation: false);
            }
        }
        public static string GetModelName(ModelDoc2 modelDoc)
        {
            if (modelDoc != null)
            {
                Configuration activeConfiguration = modelDoc.ConfigurationManager.ActiveConfiguration;
                string pathName = modelDoc.GetPathName();
                if (!string.IsNullOrEmpty(pathName))
                {
                    return Path.GetFileNameWithoutExtension(pathName) + " (" + activeConfiguration.Name + ")";
                }
            }
            return Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.DVM_Untitled_Project_ProjectName;
        }

        /// <summary>
        /// Returns true, after showing a message, when any process has the offline renderer's
        /// executable name. Otherwise it returns false without any UI.
        /// </summary>
        public static bool CheckForExistingRenderProcess()
        {
            if (Process.GetProcessesByName(OfflineRendererStarter.GetOfflineRendererExecutableName()).Length != 0)
            {
                System.Windows.Forms.MessageBox.Show(Daldarix.LocalizationResources.ApplicationsResources.ApplicationsResource.RA_SOLIDWORKS_Visualize_Offline_Renderer_still_running_Message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a render material from color.p2m under the install folder and applies it to the
        /// whole part. It then reads the applied entities back to look up the matching appearance
        /// setting. The "as PartDoc" cast yields null for a document that is not a part.
        /// </summary>
        public static SwRenderMaterial CreateDefaultSwPartAppearance(ModelDoc2 swModel)
        {
            string filename = Path.Combine(GetSwInstallDir(), "data\\graphics\\materials\\color.p2m");
            IRenderMaterial renderMaterial = swModel.Extension.CreateRenderMaterial(filename);
            renderMaterial.AddEntity(swModel as PartDoc);
            Array entities = (Array)renderMaterial.GetEntities();
            IAppearanceSetting appearanceSetting = GetAppearanceSetting(swModel, entities);
            return new SwRenderMaterial(renderMaterial, appearanceSetting);
        }

        /// <summary>
        /// Returns the render materials of a component or of a model document, and null for any
        /// other object. For a component, it also records on the tree node whether the component
        /// has its own material values.
        /// </summary>
        public static object GetModelOrComponentAppearances(object modelOrComponent, TreeNodeSW treeNode)
        {
            object result = null;
            if (modelOrComponent is Component2 component2)
            {
                result = component2.GetRenderMaterials2(1, null);
                treeNode.HasComponentOverride = component2.HasMaterialPropertyValues();
            }
            else if (modelOrComponent is ModelDoc2 modelDoc2)
            {
                result = modelDoc2.Extension.GetRenderMaterials2(1, null);
            }
            return result;
        }
        /// <summary>
        /// Only the first entity decides which display-state entities are set. A PartDoc is
        /// replaced by the model's root component, and an unsupported type or an empty or null
        /// array returns null. The value looked up for that setting is cast with "as", so a first
        /// value of another type also gives null.
        /// </summary>
        public static IAppearanceSetting GetAppearanceSetting(ModelDoc2 modelDoc, Array entities)
        {
            if (entities == null || entities.Length == 0)
            {
                return null;
            }
            ModelDocExtension extension = modelDoc.Extension;
            DisplayStateSetting displayStateSetting = extension.GetDisplayStateSetting(2);
            switch (entities.Length > 0 ? entities.GetValue(0) : null)
            {
                case Component2 component:
                    displayStateSetting.Entities = new Component2[1]
                    {
                        component
                    };
                    break;
                case PartDoc _:
                    displayStateSetting.Entities = new Component2[1]
                    {
                        GetRootComponent(modelDoc)
                    };
                    break;
                case Body2 body:
                    displayStateSetting.Entities = new Body2[1]
                    {
                        body
                    };
                    break;
                case Feature feature:
                    displayStateSetting.Entities = new Feature[1]
                    {
                        feature
                    };
                    break;
                case Face2 face:
                    displayStateSetting.Entities = new Face2[1]
                    {
                        face
                    };
                    break;
                default:
                    return null;
            }
            displayStateSetting.Option = 1;
            displayStateSetting.PartLevel = true;
            // The indexed property is read with the prepared setting, so the entity list and the
            // flags above must be assigned before this line.
            object[] materialValues = (object[])extension.DisplayStateSpecMaterialPropertyValues[displayStateSetting];
            if (materialValues == null || materialValues.Length == 0)
            {
                return null;
            }
            return materialValues[0] as IAppearanceSetting;
        }

        /// <summary>
        /// Takes the root component of the active configuration. CreateDefaultSwPartAppearance
        /// relies on this, through GetAppearanceSetting, when a part document is the entity.
        /// </summary>
        public static Component2 GetRootComponent(ModelDoc2 modelDoc)
        {
            return modelDoc.ConfigurationManager.ActiveConfiguration.GetRootComponent3(true);
        }

        /// <summary>
        /// Parses the name with '/' as the separator and returns HierarchicalName's FullName or
        /// PartialName, depending on fullName.
        /// </summary>
        public static string GetComponentName(string compName, bool fullName = false)
        {
            HierarchicalName hierarchicalName = new HierarchicalName(compName, '/');
            if (fullName)
            {
                return hierarchicalName.FullName;
            }
            return hierarchicalName.PartialName;
        }
        /// <summary>
        /// Walks the children depth-first and recursively, raising the indent by one for each level
        /// below the starting node.
        /// </summary>
        public static void PrintTree(TreeNodeSW node, int indent = 0)
        {
            foreach (TreeNodeSW child in node.Children)
            {
                PrintTree(child, indent + 1);
            }
        }
    }
}
