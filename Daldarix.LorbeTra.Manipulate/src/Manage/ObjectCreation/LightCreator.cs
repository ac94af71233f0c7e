/*
 * Creates lights with an auto-assigned name, placed at a random point around (15, 15, 15) and
 * aimed at the origin, and adds them to the current light set. When there is no current light set,
 * one is created under the current scene and made current. CheckAllowed refuses creation once a
 * configured per-set maximum is reached, then defers to the base check. The public
 * CreateLightInternalOnly methods build a light without adding it. The path variant also makes it
 * a point light with an IES profile path.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Project.Base;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LorbeTra.Manipulate.Properties;
using System;
using System.Linq;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class LightCreator : StagedNodeCreator<ILightDataModel>
    {
        #region Fields

        private readonly INotifications notifications;
        private readonly IUserSettings userSettings;
        /// <summary>
        /// Used by CreateInternalWithPath and AddToDocument in place of the changer passed to
        /// AddToDocument.
        /// </summary>
        private readonly IChanger changer;

        #endregion Fields

        #region Properties

        public float DistanceToSizeFactor { get; set; } = 0.75f;


        public float ScaleForClickedPosition { get; set; } = 4f;


        public float ScaleForCameraPosition { get; set; } = 0.8f;

        #endregion Properties

        #region Constructors

        public LightCreator(IObjectNameManager objectNameManager,
                            IProjectSelection projectSelection,
                            INotifications notifications,
                            IUserSettings userSettings,
                            IProjectCurrents projectCurrents,
                            IChanger changer)
            : base(objectNameManager, projectSelection, projectCurrents)
        {
            this.notifications = notifications;
            this.userSettings = userSettings;
            this.changer = changer;
        }

        #endregion Constructors

        #region Private Methods

        protected override bool CheckAllowed()
        {
            // With no current light set there are no lights to count, and AddToDocument will
            // create a set, so creation is allowed without the base check.
            if (projectCurrents.CurrentLightSet == null)
            {
                return true;
            }

            var maximumLights = Settings.Default.MaximumLightsPerLightSet;
            // A maximum of 0 or less means no limit; e.g. with a maximum of 8 and 8 lights in the
            // set, the user is notified and false is returned.
            if ((maximumLights > 0) && (projectCurrents.CurrentLightSet.Lights.Count() >= maximumLights))
            {
                notifications.Show(string.Format(ManipulateResource.CC_the_number_of_limited_Notification, CommonResource.C_Lights, maximumLights), NotificationButtons.Ok,
                    NotificationTypes.GenericError);
                return false;
            }

            return base.CheckAllowed();
        }

        #endregion Private Methods

        /// <summary>
        ///     Creates a light with default settings without adding it to the project.
        /// </summary>
        /// <returns>The created light</returns>
        public ILightDataModel CreateLightInternalOnly()
        {
            return (LightDataModel)CreateInternal();
        }

        public ILightDataModel CreateLightInternalOnlyWithPath(string filename)
        {
            return (LightDataModel)CreateInternalWithPath(filename);
        }

        protected override ILightDataModel CreateInternal()
        {
            var light = new LightDataModel();
            light.Name = AutoLabel(typeof(LightDataModel), CommonResource.C_Light);

            // create a distance vector to a somewhere random in the scene
            Float3 distanceToCenter = Float3.Random(new Random()).Scale(5f);
            Float3 cameraPosition = distanceToCenter.Add(new Float3(15f, 15f, 15f));

            var origin = Float3.Origin;

            // let the camera look at the middle of the scene
            CameraHelpers.LookAt(light, cameraPosition, origin);

            return light;
        }

        protected override ILightDataModel CreateInternalWithPath(string pathIn)
        {
            var light = CreateInternal();

            // Both properties are set through the injected changer rather than assigned directly:
            // first the point shape, then the IES profile path.
            changer.ChangeProperty(light, "AreaLightShape", AreaLightShapes.Point);
            changer.ChangeProperty(light, "IesProfileAssetHandlePath", pathIn);

            return light;
        }

        protected override void AddToDocument(ILightDataModel light, IChanger changerIn)
        {
            // A current scene must exist here, since a new light set is added to it.
            if (projectCurrents.CurrentLightSet == null)
            {
                var lightSet = new LightSetDataModel();
                changer.AddReference(projectCurrents.CurrentScene, "LightSets", lightSet);

                // Making the new set current means later lights go into the same set rather than
                // each creating a new one.
                projectCurrents.CurrentLightSet = lightSet;
            }

            changer.AddReference(projectCurrents.CurrentLightSet, "Lights", light);
        }
    }
}
