/*
 * Creates cameras in the current world through the staged base class. CheckAllowed requires a
 * current world and respects the per-world camera limit. CreateInternal builds a default
 * perspective camera, and AddToDocument inserts it after the current camera.
 * CreateAndAddCameraWithTransform builds a locked camera straight from a transform for
 * BackgroundPlateCreator and inserts it without calling CheckAllowed. Path-based creation throws.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LorbeTra.Manipulate.Properties;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    internal class CameraCreator : StagedNodeCreator<ICameraDataModel>
    {
        private readonly INotifications notifications;
        public CameraCreator(IObjectNameManager objectNameManager, IProjectSelection projectSelection, IProjectCurrents projectCurrents, INotifications notifications)
            : base(objectNameManager, projectSelection, projectCurrents)
        {
            this.notifications = notifications;
        }

        /// <summary>
        /// The base class check runs only after the world and the limit checks both pass; a limit
        /// of zero or less disables the limit.
        /// </summary>
        protected override bool CheckAllowed()
        {
            if (projectCurrents.CurrentWorld == null)
            {
                return false;
            }
            
            if (Settings.Default.MaximumCamerasPerWorld > 0 && projectCurrents.CurrentWorld.Cameras.Count() >= Settings.Default.MaximumCamerasPerWorld)
            {
                notifications.Show(
                    string.Format(ManipulateResource.CC_the_number_of_limited_Notification, CommonResource.C_Cameras, Settings.Default.MaximumCamerasPerWorld),
                    NotificationButtons.Ok,
                    NotificationTypes.GenericError);
                return false;
            }
            return base.CheckAllowed();
        }

        protected override ICameraDataModel CreateInternal()
        {
            CameraDataModel camera = new CameraDataModel();
            camera.Name = AutoLabel(typeof(CameraDataModel), CommonResource.C_Camera);
            // A random Float3 is shifted by (30, 10, 30), and the camera is aimed at the origin
            // from there; a new Random is made on each call.
            Float3 pos3 = Float3.Random(new Random());
            pos3 = pos3.Scale(1);
            Float3 pos = pos3.Add(new Float3(30, 10, 30));
            CameraHelpers.LookAt(camera, pos, Float3.Origin);
            // 0.2 radians is about 11.5 degrees.
            camera.PerspectiveVFieldOfView = 0.2f; // the field of view of the camera, in radians.
            camera.OrthoHeight = 1.0f;
            camera.CameraType = CameraTypes.Perspective;
            return camera;
        }

        protected override ICameraDataModel CreateInternalWithPath(string pathIn)
        {
            throw new NotImplementedException("CreateInternalWithPath not implemented for ICameraDataModel");
        }

        protected override void AddToDocument(ICameraDataModel dataModel, IChanger changer)
        {
            // -1 (no current camera) places the new camera first.
            int selectedIndex = projectCurrents.CurrentWorld.Cameras.ToList().IndexOf(projectCurrents.CurrentCamera);
            changer.InsertReference(projectCurrents.CurrentWorld, "Cameras", dataModel, selectedIndex + 1); //place it after the current camera
        }

        /// <summary>
        /// The camera looks along -c from position d. Its target is where that ray meets the plane
        /// through the origin with normal c. For example, d = (0,0,10) and c = (0,0,1) give a
        /// target of (0,0,0).
        /// </summary>
        public ICameraDataModel CreateAndAddCameraWithTransform(Matrix34 cameraMatrix, float vfov, Float2 projectionOffset, float projectionSkew, string name, IChanger changer)
        {
            CameraDataModel camera = new CameraDataModel();
            camera.Name = name;
            camera.PerspectiveVFieldOfView = vfov;
            camera.ProjectionOffset = projectionOffset;
            camera.ProjectionSkew = projectionSkew;

            camera.Position = cameraMatrix;

            // figure out what the target should be - calculate ray from image plane from camera center and direction to origin.  Calculate intersection of ray with the  plane and set the target to the point.
            camera.Target = Matrix34.Translation((cameraMatrix.d - cameraMatrix.c) );

            camera.OrthoHeight = 1.0f;
            camera.CameraType = CameraTypes.Perspective;
            camera.IsLocked = true; 

            Plane p = Plane.FromNormalAndPoint(cameraMatrix.c, Float3.Origin);            
            p.CalcRayIntersection(new Ray(cameraMatrix.d, -cameraMatrix.c), out Float3 intr);
            camera.Target = Matrix34.Translation(intr); 

            // Uses the same insert-after-current rule, so projectCurrents.CurrentWorld must be
            // set, because AddToDocument reads its cameras.
            AddToDocument(camera, changer);

            return camera;
        }


    }
}
