/*
 * Creates a new scene in the current world and inserts it directly after the current scene through
 * the changer, then updates the selection. No scene is created, and null is returned, when no
 * world is current or when the world already holds the configured maximum number of scenes; only
 * the maximum case shows a notification. The new scene gets its light set directly on the model
 * objects before the single InsertReference call adds the scene to the world.
 */
using System.Linq;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LorbeTra.Manipulate.Properties;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class SceneCreator : NodeCreator<ISceneDataModel>, ICreateNode<ISceneDataModel>
    {
        private readonly INotifications notifications;
        private readonly IProjectSelection projectSelection;
        private readonly IProjectCurrents projectCurrents;

        public SceneCreator(IObjectNameManager objectNameManager, INotifications notifications,
            IProjectSelection projectSelection, IProjectCurrents projectCurrents) : base(objectNameManager)
        {
            this.notifications = notifications;
            this.projectSelection = projectSelection;
            this.projectCurrents = projectCurrents;
        }

        public ISceneDataModel CreateAndAdd(IChanger changer)
        {
            if (projectCurrents.CurrentWorld == null)
                return null;
            // A maximum of zero or below turns the limit off; with a maximum of 5 and 5 scenes
            // already in the world, 5 >= 5 refuses the new scene.
            if (Settings.Default.MaximumScenesPerWorld > 0 &&
                projectCurrents.CurrentWorld.Scenes.Count() >= Settings.Default.MaximumScenesPerWorld)
            {
                notifications.Show(string.Format(ManipulateResource.CC_the_number_of_limited_Notification,
                        CommonResource.C_Scenes, Settings.Default.MaximumScenesPerWorld),
                    NotificationButtons.Ok, NotificationTypes.GenericError);
                return null;
            }

            SceneDataModel newScene = new SceneDataModel();
            newScene.Name = AutoLabel(typeof(SceneDataModel), "Scene");
            //Give each scene a light set because by default the UI enables the scene's light set
            LightSetDataModel newLightSet = new LightSetDataModel();
            newLightSet.Name = AutoLabel(typeof(LightSetDataModel), "Light Set");
            newScene.AddLightSet(newLightSet);

            // If the current scene is not in the world's list, IndexOf gives -1 and the new scene
            // goes in at position 0; otherwise it lands right after the current one, e.g. current
            // at 2 puts the new scene at 3.
            int index = projectCurrents.CurrentWorld.Scenes.ToList()
                .IndexOf(projectCurrents.CurrentScene); //don't use propertynodehandler
            changer.InsertReference(projectCurrents.CurrentWorld, nameof(projectCurrents.CurrentWorld.Scenes),
                newScene, index + 1);

            SetSelection(newScene, projectSelection, projectCurrents);

            return newScene;
        }
    }
}
