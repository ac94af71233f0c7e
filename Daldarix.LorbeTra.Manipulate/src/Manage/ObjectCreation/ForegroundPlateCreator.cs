/*
 * Lets the user pick an image and inserts a foreground plate that uses it into the current scene,
 * right after the current foreground plate. The dialog-driven CreateAndAdd checks for a current
 * scene and a configured maximum plate count, then shows the dialog. It passes the chosen file to
 * the filename overload, which builds the texture and the named plate and inserts it inside a
 * composite command. MakeCurrent selects only the given plate and makes it the current node.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LorbeTra.Manipulate.Properties;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class ForegroundPlateCreator : NodeCreator<IForegroundPlateDataModel>, ICreateNode<IForegroundPlateDataModel>, ICreateNodeFromFile<IForegroundPlateDataModel>
    {
        #region Fields

        private readonly IFileDialogManager fileDialogManager;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;
        /// <summary>
        /// Also used as the changer by the dialog-driven CreateAndAdd, through a cast to IChanger.
        /// </summary>
        private readonly IUndoRedoManager undoRedoManager;
        private readonly INotifications notifications;
        #endregion Fields

        #region Properties
        private readonly IProjectCurrents projectCurrents;
        private readonly IProjectSelection projectSelection;
        #endregion Properties

        #region Constructors

        public ForegroundPlateCreator(IObjectNameManager objectNameManager,
                                      IFileDialogManager fileDialogManager,
                                      IProjectDocumentHelpers projectDocumentHelpers,
                                      IUndoRedoManager undoRedoManager,
                                      INotifications notifications,
                                      IProjectCurrents projectCurrents,
                                      IProjectSelection projectSelection)
            : base(objectNameManager)
        {
            this.fileDialogManager = fileDialogManager;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.undoRedoManager = undoRedoManager;
            this.notifications = notifications;
            this.projectCurrents = projectCurrents;
            this.projectSelection = projectSelection;
        }

        #endregion Constructors

        #region ICreateNode<IForegroundPlateDataModel> Members

        public IForegroundPlateDataModel CreateAndAdd(IChanger changer)
        {
            // Without a current scene there is nowhere to insert the plate, so nothing is created.
            if (projectCurrents.CurrentScene == null)
            {
                return null;
            }


            // The limit comes from the MaximumBackgroundPlatesPerBackground setting, and a value
            // of 0 or less means no limit; e.g. with a limit of 4 and 4 plates in the scene,
            // creation is refused.
            if (Settings.Default.MaximumBackgroundPlatesPerBackground > 0 &&
                projectCurrents.CurrentScene.ForegroundPlates.Count() >=
               Settings.Default.MaximumBackgroundPlatesPerBackground)
            {
                Log.Error("maximum amount of foregroundplates exceeded");
                // The failure is logged and reported as a general error with no exception
                // attached, and no dialog is shown.
                notifications.ShowException(ExceptionNotificationTypes.GeneralError, null);
                return null;
            }

            if (fileDialogManager.OpenForegroundPlateFileDialog.ShowDialog(fileDialogManager.Win32Window) !=
                DialogResult.OK)
            {
                return null;
            }

            // The next foreground plate dialog opens in the folder of the file just chosen.
            fileDialogManager.OpenForegroundPlateFileDialog.InitialDirectory =
                Path.GetDirectoryName(fileDialogManager.OpenForegroundPlateFileDialog.FileName);

            // The undo/redo manager, cast to IChanger, is passed as the changer instead of the
            // changer argument.
            return CreateAndAdd(fileDialogManager.OpenForegroundPlateFileDialog.FileName, (IChanger)undoRedoManager);
        }

        /// <summary>
        /// Callers must ensure a current scene exists, because this overload reads it without a
        /// null check.
        /// </summary>
        public IForegroundPlateDataModel CreateAndAdd(string filename, IChanger changer)
        {
            // If the 'sel' texture is not located within the database, we need to import it, otherwise,
            // just return the DataModel that represents it.
            var inventoryTexture = projectDocumentHelpers.FindOrBuildTexture(filename, false);

            // Name the new foreground plate.
            var foregroundPlateName = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(filename));
            // The name is the file name without extension, with percent escapes decoded, e.g.
            // "sky%20line.png" becomes "sky line".
            var foregroundPlate = new ForegroundPlateDataModel { Name = foregroundPlateName };

            // The insertion and the texture assignment are done within one composite command.
            using (undoRedoManager.BeginCompositeCommand())
            {

                // IndexOf gives -1 when there is no current plate or it is not in this scene, so
                // the plate goes to the front; e.g. plates [A, B, C] with B current insert at 2,
                // after B.
                var index = projectCurrents.CurrentScene.ForegroundPlates.ToList().IndexOf(projectCurrents.CurrentForegroundPlate);
                changer.InsertReference(projectCurrents.CurrentScene, "ForegroundPlates", foregroundPlate, index + 1);

                // The texture is assigned directly on the model after insertion, not through the
                // changer.
                foregroundPlate.Texture = inventoryTexture;

            }
            return foregroundPlate;
        }

        public void MakeCurrent(IForegroundPlateDataModel backgroundPlate)
        {
            // SelectOnly runs first; SetSelection then selects a one-item list holding the plate
            // and makes it current.
            projectSelection.SelectOnly(backgroundPlate);
            SetSelection(backgroundPlate, projectSelection, projectCurrents);
        }

        #endregion ICreateNode<IForegroundPlateDataModel> Members
    }
}
