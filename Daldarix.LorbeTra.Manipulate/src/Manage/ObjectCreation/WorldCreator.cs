/*
 * Creates a new world with a default content tree, inserts it into the project after the current
 * world, then makes it the current world and updates the selection. The tree holds a model set, a
 * scene with a light set and one light, and a camera, all attached directly on the model objects
 * before a single InsertReference call adds the world through the changer. Creation is refused
 * with a logged error and a notification when the project already holds the configured maximum
 * number of worlds.
 */
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LorbeTra.Manipulate.Properties;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class WorldCreator : NodeCreator<IWorldDataModel>, ICreateNode<IWorldDataModel>
    {
        private readonly INotifications notifications;
        private readonly IProjectSelection projectSelection;
        private readonly IProjectCurrents projectCurrents;
        private readonly IDataProvider dataProvider;

        public WorldCreator(IObjectNameManager objectNameManager, INotifications notifications,
            IProjectSelection projectSelection, IProjectCurrents projectCurrents, IDataProvider dataProvider) : base(objectNameManager)
        {
            this.notifications = notifications;
            this.projectSelection = projectSelection;
            this.projectCurrents = projectCurrents;
            this.dataProvider = dataProvider;
        }

        public IWorldDataModel CreateAndAdd(IChanger changer)
        {
            // A maximum of zero or below turns the limit off; with a maximum of 3 and 3 worlds in
            // the project, 3 >= 3 stops creation here and returns null.
            if (Settings.Default.MaximumWorldsPerProject > 0 &&
                dataProvider.Project.Worlds.Count() >= Settings.Default.MaximumWorldsPerProject)
            {
                Log.Error($"maximum amount of worlds exceeded");
                notifications.ShowException(ExceptionNotificationTypes.GeneralError, null);
                return null;
            }

            WorldDataModel newWorld = new WorldDataModel();
            newWorld.Name = AutoLabel(typeof(WorldDataModel), "World");

            ModelSetDataModel modelSet = new ModelSetDataModel();
            modelSet.Name = AutoLabel(typeof(IModelSetDataModel), "Model Set");
            newWorld.AddModelSet(modelSet);

            //Give each new world a scene with a light set
            SceneDataModel scene = new SceneDataModel();
            scene.Name = AutoLabel(typeof(SceneDataModel), "Scene");
            newWorld.AddScene(scene);

            LightSetDataModel lightSet = new LightSetDataModel();
            lightSet.Name = AutoLabel(typeof(LightSetDataModel), "Light Set");
            scene.AddLightSet(lightSet);

            LightDataModel light = new LightDataModel();
            light.Name = AutoLabel(typeof(LightDataModel), "Light");
            // The light eye is a random vector scaled by 5 and shifted by (15, 15, 15), and the
            // light is aimed at the origin.
            Float3 lightEye = Float3.Random(new System.Random()).Scale(5.0f).Add(new Float3(15.0f, 15.0f, 15.0f));
            Float3 lightFocus = Float3.Origin;
            CameraHelpers.LookAt(light, lightEye, lightFocus);
            lightSet.AddLight(light);

            // Add a camera
            CameraDataModel camera = new CameraDataModel();
            camera.Name = AutoLabel(typeof(CameraDataModel), "Camera");
            // The camera eye follows the same scheme with scale 1 and offset (10, 10, 20), also
            // looking at the origin.
            Float3 cameraEye = Float3.Random(new System.Random()).Scale(1.0f).Add(new Float3(10.0f, 10.0f, 20.0f));
            Float3 cameraFocus = Float3.Origin;
            CameraHelpers.LookAt(camera, cameraEye, cameraFocus);
            camera.PerspectiveVFieldOfView = 0.2f;
            newWorld.AddCamera(camera);

            // When no world is current, or the current world is not in the list, IndexOf gives -1
            // and the new world is inserted at position 0.
            var index = dataProvider.Project.Worlds.ToList().IndexOf(projectCurrents.CurrentWorld); //don't use propertynodehandler
            changer.InsertReference(dataProvider.Project, nameof(dataProvider.Project.Worlds), newWorld, index+1);
            // The current world is switched before SetSelection runs, so the selection step
            // already sees the new world as current.
            projectCurrents.CurrentWorld = newWorld; 
            
            SetSelection(newWorld, projectSelection, projectCurrents);

            return newWorld;
        }
    }
}
