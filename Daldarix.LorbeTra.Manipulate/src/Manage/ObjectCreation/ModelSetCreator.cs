/*
 * Inserts a new, automatically named model set into the current world, right after the current
 * model set, then selects it and makes it current. It returns null without changes when there is
 * no current world or when the configured maximum of model sets per world is reached; in the
 * second case it shows a notification first.
 */
using System.Linq;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.LocalizationResources.ToolbarResources;
using Daldarix.LorbeTra.Manipulate.Properties;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class ModelSetCreator : NodeCreator<IModelSetDataModel>, ICreateNode<IModelSetDataModel>
    {
        private readonly INotifications notifications;
        private readonly IProjectSelection projectSelection;
        private readonly IProjectCurrents projectCurrents;
        public ModelSetCreator(IObjectNameManager objectNameManager,
            INotifications notifications,
            IProjectSelection projectSelection,
            IProjectCurrents projectCurrents)
            : base(objectNameManager)
        {
            this.notifications = notifications;
            this.projectSelection = projectSelection;
            this.projectCurrents = projectCurrents;
        }

        public IModelSetDataModel CreateAndAdd(IChanger changer)
        {
            if (projectCurrents.CurrentWorld == null)
            {
                return null;
            }

            var maximumProp = Settings.Default.MaximumModelSetsPerWorld;
            // A maximum of 0 or less means no limit; e.g. with a maximum of 5 and 5 sets in the
            // world, a notification is shown and null is returned.
            if ((maximumProp > 0) && (projectCurrents.CurrentWorld.ModelSets.Count() >= maximumProp))
            {
                notifications.Show(string.Format(
                    ManipulateResource.CC_the_number_of_limited_Notification,
                    ToolbarResource.PT_Model_Sets_MenuItem, Settings.Default.MaximumModelSetsPerWorld), NotificationButtons.Ok, NotificationTypes.GenericError);
                return null;
            }

            var modelSet = new ModelSetDataModel { Name = AutoLabel(typeof(ModelSetDataModel), NodePropertiesResource.NP_Model_Set) };

            // IndexOf gives -1 when there is no current model set or it is not in this world, so
            // the new set is inserted at index 0; with sets [A, B] and B current it goes in at 2.
            int index = projectCurrents.CurrentWorld.ModelSets.ToList().IndexOf(projectCurrents.CurrentModelSet);

            changer.InsertReference(projectCurrents.CurrentWorld, "ModelSets", modelSet, index + 1);
            // Selects the new set alone and makes it current, so the next call inserts after it.
            SetSelection(modelSet, projectSelection, projectCurrents);

            return modelSet;
        }
    }
}
