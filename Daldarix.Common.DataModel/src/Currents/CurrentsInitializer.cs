/*
 * Loads the saved current items of a project into IProjectCurrents. Establish reads a currents
 * store from the undo/redo provider's project data store, fetches the stored values for the
 * provider's project and assigns them one by one to projectCurrents. During these assignments the
 * configuration synchronizer's DontPushToOtherConfigurations flag is held at true. Establish runs
 * once when the object is built up and again each time the project document raises Initialized.
 */
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Reflection;

namespace Daldarix.Common.DataModel.Currents
{
    [Obfuscation(Exclude = true)]
    public class CurrentsInitializer : IBuilderAware
    {

        readonly IUndoRedoDataProvider undoRedoDataProvider;
        readonly IProjectDocument projectDocument;
        readonly IProjectCurrents projectCurrents;
        readonly ConfigurationDataSynchronizer configurationDataSynchronizer;

        public CurrentsInitializer(IUndoRedoDataProvider undoRedoDataProvider, IProjectDocument projectDocument, IProjectCurrents projectCurrents, ConfigurationDataSynchronizer configurationDataSynchronizer)
        {
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.projectCurrents = projectCurrents;
            this.projectDocument = projectDocument;
            this.configurationDataSynchronizer = configurationDataSynchronizer;
        }

        /// <summary>
        /// When no store exists this method does nothing, so projectCurrents keeps whatever values
        /// it held before.
        /// </summary>
        private void Establish()
        {
            var store = undoRedoDataProvider.ProjectDataStore.ProjectCurrentsStore.GetValue();

            if (store == null)
            {
                return;
            }

            var currents = store.FetchCurrents(undoRedoDataProvider.Project);

            // The flag is set before any assignment and cleared in the finally block, so it
            // returns to false even if a setter throws.
            configurationDataSynchronizer.DontPushToOtherConfigurations = true;

            try
            {
                projectCurrents.CurrentWorld = currents.CurrentWorld;
                projectCurrents.CurrentCamera = currents.CurrentCamera;
                projectCurrents.CurrentModelSet = currents.CurrentModelSet;
                // The model set is assigned first because this fallback reads it back from
                // projectCurrents. With no stored animation set and a current model set M, the
                // animation set becomes M.GetCurrentAnimationSet(); with neither, it becomes null.
                projectCurrents.CurrentAnimationSet = (currents.CurrentAnimationSet ?? (projectCurrents.CurrentModelSet != null ? projectCurrents.CurrentModelSet.GetCurrentAnimationSet() : null));
                projectCurrents.CurrentScene = currents.CurrentScene;
                projectCurrents.CurrentAnimation = currents.CurrentAnimation;
                projectCurrents.CurrentBackground = currents.CurrentBackground;
                projectCurrents.CurrentBackgroundPlate = currents.CurrentBackgroundPlate;
                projectCurrents.CurrentForegroundPlate = currents.CurrentForegroundPlate;
                projectCurrents.CurrentLightSet = currents.CurrentLightSet;
                projectCurrents.CurrentConfiguration = currents.CurrentConfiguration;
            }
            finally
            {
                configurationDataSynchronizer.DontPushToOtherConfigurations = false;
            }
        }

        #region IBuilderAware Members

        /// <summary>
        /// Establish runs before the subscription, so the first load happens at build-up and not
        /// only on a later Initialized event.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            Establish();

            projectDocument.Initialized += projectDocument_Initialized;
        }

        /// <summary>
        /// Each time the document is initialized, the stored currents are loaded again.
        /// </summary>
        void projectDocument_Initialized(object sender, EventArgs e)
        {
            Establish();
        }

        /// <summary>
        /// Unsubscribing stops further reloads after teardown.
        /// </summary>
        public void OnTearingDown()
        {
            projectDocument.Initialized -= projectDocument_Initialized;
        }

        #endregion
    }
}
