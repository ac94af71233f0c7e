/*
 * Creates environment backgrounds in the current scene. The parameterless CreateAndAdd checks for
 * a current scene and the configured per-scene limit, then asks the user for a file and remembers
 * its folder. It hands the chosen path to the file-based CreateAndAdd, which builds the texture
 * and a name and inserts the background just after the current one. CreateSky builds a
 * physical-sky background named from "Sunlight" and adds it through the changer injected at
 * construction. MakeCurrent makes a given background the only selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LorbeTra.Manipulate.Properties;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class BackgroundCreator : NodeCreator<IBackgroundDataModel>, ICreateNode<IBackgroundDataModel>, ICreateNodeFromFile<IBackgroundDataModel>
    {
        private const int _startingNumber = 2;
        private static readonly ILog log = LogManager.GetLogger();

        private readonly IFileDialogManager fileDialogManager;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;
        private readonly INotifications notifications;
        private readonly IProjectSelection projectSelection;
        private readonly IProjectCurrents projectCurrents;
        private readonly IComposerProductSettings productSettings;
        /// <summary>
        /// Used only by CreateSky, which takes no changer argument; both CreateAndAdd overloads use
        /// the changer passed to them instead.
        /// </summary>
        private readonly IChanger changer;
        private readonly IUserFolders userFolders;

        public BackgroundCreator(IObjectNameManager objectNameManager,
            IFileDialogManager fileDialogManager,
            IProjectDocumentHelpers projectDocumentHelpers,
            INotifications notifications,
            IProjectSelection projectSelection,
            IProjectCurrents projectCurrents,
            IChanger changer,
            IComposerProductSettings productSettings,
            IUserFolders userFolders)
            : base(objectNameManager)
        {
            this.fileDialogManager = fileDialogManager;
            this.productSettings = productSettings;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.notifications = notifications;
            this.projectSelection = projectSelection;
            this.projectCurrents = projectCurrents;
            this.changer = changer;
            this.userFolders = userFolders;
        }

        public IBackgroundDataModel CreateAndAdd(IChanger changer)
        {
            if (projectCurrents.CurrentScene == null)
            {
                return null;
            }

            // A limit of zero or less turns the check off; with a limit of 4 and 4 backgrounds
            // already in the scene, the user sees an error notification and nothing is added.
            if (Settings.Default.MaximumBackgroundsPerScene > 0 && projectCurrents.CurrentScene.Backgrounds.Count() >= Settings.Default.MaximumBackgroundsPerScene)
            {
                notifications.Show(
                    string.Format(ManipulateResource.CC_the_number_of_limited_Notification, CommonResource.C_Environments, Settings.Default.MaximumBackgroundsPerScene),
                    NotificationButtons.Ok,
                    NotificationTypes.GenericError);
                return null;
            }

            if (fileDialogManager.OpenEnvironmentFileDialog.ShowDialog(fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }

            // Storing the chosen file's folder makes the next environment dialog open there.
            fileDialogManager.OpenEnvironmentFileDialog.InitialDirectory = Path.GetDirectoryName(fileDialogManager.OpenEnvironmentFileDialog.FileName);
            return CreateAndAdd(fileDialogManager.OpenEnvironmentFileDialog.FileName, changer);
        }

        public IBackgroundDataModel CreateAndAdd(string filename, IChanger changer)
        {
            IInventoryTextureDataModel texture = projectDocumentHelpers.FindOrBuildTexture(filename ?? "internal://black", false);
            // Escaped characters are decoded, so "My%20Studio.hdr" becomes "My Studio".
            string defaultName = filename == null ? "HDR Light Studio" : Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(filename) ?? "Background");
            List<string> backgroundNames = projectCurrents.CurrentScene.Backgrounds.Select(p => p.Name).ToList();
            // The extension is stripped a second time, so a decoded name such as "a.b" becomes "a"
            // before it is compared with the scene's existing background names.
            string newName = Daldarix.Common.Base.General.NamingPatternForImportFiles.UpdatedName(Path.GetFileNameWithoutExtension(defaultName), backgroundNames);

            BackgroundDataModel background = new BackgroundDataModel
            {
                Name = newName,
                Texture = texture,
                BackgroundType = BackgroundType.Color,
                HdrlsProjectData = filename == null ? "" : null
            };

            // These defaults turn the background by π/2 (90°) and mirror it horizontally.
            if (productSettings.FeatureSettings.UseDeltaPixDataDefaults)
            {
                background.Rotation = (float)(Math.PI / 2.0);
                background.FlipImageX = true;
            }
            // IndexOf gives -1 when there is no current background or it is not in this scene, so
            // the insert position becomes 0. Otherwise the new background follows the current one:
            // current at 2 means insertion at 3.
            int selectedIndex = projectCurrents.CurrentScene.Backgrounds.ToList().IndexOf(projectCurrents.CurrentBackground);
            changer.InsertReference(projectCurrents.CurrentScene, "Backgrounds", background, selectedIndex + 1);
            return background;
        }

        public void MakeCurrent(IBackgroundDataModel backgroundPlate)
        {
            // SelectOnly drops any other selected objects before the base class updates the
            // current background.
            projectSelection.SelectOnly(backgroundPlate);
            SetSelection(backgroundPlate, projectSelection, projectCurrents);
        }

        public IBackgroundDataModel CreateSky()
        {
            BackgroundDataModel background = new BackgroundDataModel();

            background.Name = "Sunlight";

            // This query is deferred and runs again on every later use, including each Contains
            // call in the loop. Only backgrounds with physical sky enabled whose names start with
            // "Sunlight" count.
            IEnumerable<string> backroundNames = projectCurrents.CurrentScene.Backgrounds
            .Where(bckgrnds => bckgrnds.EnablePhysicalSky)
            .Where(bckgrnds => bckgrnds.Name.StartsWith(background.Name))
            .Select(bckgrnds => bckgrnds.Name);

            if (backroundNames.ToList().Any())
            {
                // Suffixes start at 2. If "Sunlight" exists, the new name is "Sunlight2"; if
                // "Sunlight2" also exists, it is "Sunlight3". If no sky background matches, the
                // name stays "Sunlight".
                for (int i = 2; i < int.MaxValue; i++)
                {
                    string nameToCheck = string.Format("{0}{1}", background.Name, i);

                    if (!backroundNames.Contains(nameToCheck))
                    {
                        background.Name = string.Format("{0}{1}", background.Name, i);
                        break;
                    }
                }
            }

            background.BackgroundType = BackgroundType.Color;
            background.EnablePhysicalSky = true;
            if (productSettings.FeatureSettings.UseDeltaPixDataDefaults)
            {
                background.Rotation = (float)(Math.PI / 2.0);
            }
            background.ImageCenterHeight = 0F;

            int selectedIndex = projectCurrents.CurrentScene.Backgrounds.ToList().IndexOf(projectCurrents.CurrentBackground);
            // Same insertion rule as CreateAndAdd, but it goes through the injected changer field.
            changer.InsertReference(projectCurrents.CurrentScene, "Backgrounds", background, selectedIndex + 1);
        
            return background;
        }

    }
}
