/*
 * Links one positionable data model to a PhysX dynamic rigid body. SetModel must come before
 * InitializePhysics. InitializePhysics builds the actor from the model's parts, filter data and
 * rigid-body settings. It then keeps a clone of the model and adds the actor to the scene at an
 * identity pose. Each UpdateTransforms call multiplies the clone's world matrix by the body's
 * current pose and writes the result back through the transient data changer.
 * ApplyEarthquakeEffect pushes the same body with a force scaled by its mass.
 */
using System.Collections.Generic;
using System.Numerics;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces;
using Microsoft.Practices.ObjectBuilder;
using PhysX;
using FilterData = PhysX.FilterData;
using Matrix4x4 = System.Numerics.Matrix4x4;
using Vec3 = System.Numerics.Vector3;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.Physics.Manage
{
    public class RigidBodyBoundingBoxPhysicsBridge : IPhysicsNodeBridge
    {
        #region Scene body (data, PhysicsHelpers constructor)

        IPositionableDataModel positionableDataModel;

        readonly IModelHelpers _modelHelpers;

        readonly IPhysicsHelpers _physicsHelpers;
        readonly ICollisionHelper _collisionHelper;
        private RigidDynamic _rigidDynamic;

        /// <summary>
        /// Reads the rigid-body settings from the model. A model instance is tried first, and any
        /// other non-null model is read as a part instance. Null is returned when no model is set
        /// or the stored physics object is not a RigidBodyPhysics.
        /// </summary>
        public Daldarix.Common.Graphics.Physics.RigidBodyPhysics UserPhysics
        {
            get
            {
                if (positionableDataModel != null)
                {
                    if (positionableDataModel as IModelInstanceDataModel != null)
                    {
                        IModelInstanceDataModel instance = positionableDataModel as IModelInstanceDataModel;
                        return instance.UserPhysics as
                            Daldarix.Common.Graphics.Physics.RigidBodyPhysics;
                    }
                    else
                    {
                        IPartInstanceDataModel instance = positionableDataModel as IPartInstanceDataModel;
                        return instance.UserPhysics as
                            Daldarix.Common.Graphics.Physics.RigidBodyPhysics;
                    } 
                }
                return null;

            }
        }

        #endregion

        #region Scene Constructor

        public RigidBodyBoundingBoxPhysicsBridge(IPhysicsHelpers physicsHelpers, IModelHelpers modelHelpers,
            ICollisionHelper collisionHelper)
        {
            _physicsHelpers = physicsHelpers;
            _modelHelpers = modelHelpers;
            _collisionHelper = collisionHelper;
        }

        #endregion

        #region Scene IPhysicsNodeBridge Implementation

        /// <summary>
        /// Holds the base placement that UpdateTransforms combines with the body's pose, because
        /// the body itself starts at identity.
        /// </summary>
        IPositionableDataModel _clonedPosition = new PositionableDataModel();

        public void InitializePhysics(PhysX.Scene scenePhysX, List<Float3> orgCylinderVertices,
            List<int> orgCylinderIndices)
        {
            var shapes = new List<PhysX.Shape>();

            _rigidDynamic = scenePhysX.Physics.CreateRigidDynamic(null);
            // Uses the model set by SetModel, so calling this before SetModel has no model to
            // read.
            _rigidDynamic.Name = positionableDataModel.Name;

            var material = scenePhysX.Physics.CreateMaterial(UserPhysics.StaticFriction,
                UserPhysics.DynamicFriction, UserPhysics.Restitution);

            shapes.AddRange(_physicsHelpers.CreateShapeFromParts(positionableDataModel, _rigidDynamic,
                _collisionHelper, scenePhysX, material, true));

            // Taken after the shapes are built and kept for the bridge's lifetime, so every later
            // update starts from this placement.
            _clonedPosition = positionableDataModel.Clone(true) as IPositionableDataModel;

            for (int index = 0; index < shapes.Count; index++)
            {
                //Set the simulation filter data for the shapes
                var simulationFilterData = new FilterData(); 
            
                // Word0 marks the shape's own collision group and Word1 the groups it reacts to,
                // both set to the drivable-obstacle flags.
                simulationFilterData.Word0 = (uint)CollisionFlag.COLLISION_FLAG_DRIVABLE_OBSTACLE;
                simulationFilterData.Word1 = (uint)CollisionFlag.COLLISION_FLAG_DRIVABLE_OBSTACLE_AGAINST;

                shapes[index].SetSimulationFilterData(simulationFilterData);

                //Set the vehicle specific query filter data
                var queryFilterData = new FilterData();
                // The vehicle manager fills the query data so that vehicle scene queries see these
                // shapes as non-drivable.
                VehicleManager.VehicleSetupNonDrivableShapeQueryFilterData(ref queryFilterData);

                shapes[index].SetQueryFilterData(queryFilterData);

            }

            // The pose measures only displacement from the initial placement. For example, if the
            // body later moves 2 units along X, the model's world matrix becomes the clone's
            // matrix times that translation.
            _rigidDynamic.GlobalPose = _physicsHelpers.GetMatrix4x4FromDaldarixMatrix34(Matrix34.Identity);
        

            if (UserPhysics.IsKinematic)
            {
                // This assignment replaces the whole flag set. A kinematic body is then moved by
                // setting its pose rather than by forces.
                _rigidDynamic.RigidBodyFlags = RigidBodyFlag.Kinematic;
                
            }

            // This runs after the shapes are attached, because the inertia is computed from them.
            _rigidDynamic.SetMassAndUpdateInertia(UserPhysics.Mass, null);
            scenePhysX.AddActor(_rigidDynamic);
        }

        public void UpdateTransforms(ITransientDataChanger transientDataChanger)
        {
            
            // Converts the simulated pose back into the model's matrix type before it is combined
            // with the stored base.
            Matrix34 daldarixMatrix34 = _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(_rigidDynamic.GlobalPose);

            transientDataChanger.ChangeWorldPosition(
                (IWorldPositionableDataModel) positionableDataModel,
                  ((IWorldPositionableDataModel)_clonedPosition).GetWorldMatrix() * daldarixMatrix34
                );
        }

        public void SetModel(IPositionableDataModel positionableDataModel)
        {
            this.positionableDataModel = positionableDataModel;
        }

        public void ShutDown()
        {

        }

        public IEnumerable<IPositionableDataModel> ModifiedPositionableData
        {
            // Reports only the single bound model as changed after each update.
            get { yield return this.positionableDataModel; }
        }

        #endregion

        #region Scene Update

        public void PreUpdate(float timeStep)
        {
        }

        #endregion

        #region Scene Unused IPhysicsNodeBridge Methods specific to Kinamatic Animation

        public void FirstUpdate()
        {
        }

        #endregion

        #region Earthquake methods

        public void ApplyEarthquakeEffect(Vec3 forceDir, float forceIntensity)
         {
             // Scaling by mass gives every body the same acceleration. For example, an intensity
             // of 3 on a mass of 10 gives a force of 30 per unit of direction.
             float magnitude = forceIntensity * UserPhysics.Mass;
             
             // The final argument wakes a sleeping body, so the force takes effect immediately.
             _rigidDynamic.AddForce(magnitude * forceDir, ForceMode.Force, true);
         }

        #endregion
    }
}
