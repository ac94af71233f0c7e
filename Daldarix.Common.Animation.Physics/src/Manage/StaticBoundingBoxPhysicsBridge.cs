/*
 * Turns a model or part instance with static body physics into a fixed PhysX actor built from the
 * collision shapes of its parts. SetModel must be called before InitializePhysics, which reads the
 * model's name and physics settings. InitializePhysics then creates a material and shapes, tags
 * each shape with collision filter data and adds the actor to the scene. Because the actor never
 * moves, the bridge reports no modified data and its update and shutdown hooks do nothing.
 */
using System.Collections.Generic;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Graphics.Physics;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Manage
{
    public class StaticBoundingBoxPhysicsBridge : IPhysicsNodeBridge
    {
        private IPositionableDataModel _positionableDataModel;
        private readonly IPhysicsHelpers _physicsHelpers;
        private readonly ICollisionHelper _collisionHelper;

        private RigidStatic _rigidStatic;

        /// <summary>
        /// Reads the physics settings from the model as a model instance if it is one, otherwise as
        /// a part instance. Yields null when no model is set or when the settings are not
        /// StaticBodyPhysics.
        /// </summary>
        public StaticBodyPhysics UserPhysics
        {
            get
            {
                if(_positionableDataModel != null)
                {
                    var instance = _positionableDataModel as IModelInstanceDataModel;
                    if (instance != null)
                    {
                        return instance.UserPhysics as StaticBodyPhysics;
                    }
                    return (_positionableDataModel as IPartInstanceDataModel).UserPhysics as StaticBodyPhysics;
                }
                return null;
            }
        }
        public StaticBoundingBoxPhysicsBridge(IPhysicsHelpers physicsHelpers, ICollisionHelper collisionHelper)
        {
            _physicsHelpers = physicsHelpers;
            _collisionHelper = collisionHelper;
        }
        public void SetModel(IPositionableDataModel positionableDataModel)
        {
            _positionableDataModel = positionableDataModel;
        }
        /// <summary>
        /// Always empty, since nothing is written back for a static body.
        /// </summary>
        public IEnumerable<IPositionableDataModel> ModifiedPositionableData
        {
            get { yield break; }
        }
        public void InitializePhysics(Scene scenePhysX, List<Float3> orgCylinderVertices, List<int> orgCylinderIndices)
        {

            var shapes = new List<Shape>();
            _rigidStatic = scenePhysX.Physics.CreateRigidStatic();
            _rigidStatic.Name = _positionableDataModel.Name; 
            
            // The material takes static friction, dynamic friction and restitution, in that order,
            // from the user settings, which must not be null here.
            PhysX.Material pxMaterial = scenePhysX.Physics.CreateMaterial(
                UserPhysics.StaticFriction,
                UserPhysics.DynamicFriction,
                UserPhysics.Restitution);

            // ConvexEnabled decides whether the part shapes are cooked as convex or as triangle
            // meshes.
            shapes.AddRange(_physicsHelpers.CreateShapeFromParts(_positionableDataModel, _rigidStatic, _collisionHelper,
                                           scenePhysX, pxMaterial, UserPhysics.ConvexEnabled));

           
            for (int i = 0; i < shapes.Count; i++)
            {
                // Word0 marks the shape as a drivable obstacle, and Word1 lists the groups it
                // collides against. Per CollisionFlag those are ground, chassis, obstacles and
                // drivable obstacles, but not wheels.
                var simulationFilterData = new FilterData();
                simulationFilterData.Word0 = (uint)CollisionFlag.COLLISION_FLAG_DRIVABLE_OBSTACLE;
                simulationFilterData.Word1 = (uint)CollisionFlag.COLLISION_FLAG_DRIVABLE_OBSTACLE_AGAINST;
                shapes[i].SetSimulationFilterData(simulationFilterData);
                
                FilterData vehicleQueryFilterData = new FilterData();
                // Query filter data comes from VehicleManager's non-drivable setup and is separate
                // from the simulation filter above.
                VehicleManager.VehicleSetupNonDrivableShapeQueryFilterData(ref vehicleQueryFilterData);
                shapes[i].SetQueryFilterData(vehicleQueryFilterData);
            }

            // The actor keeps an identity pose, so any world placement must come from the shapes
            // themselves.
            _rigidStatic.GlobalPose = _physicsHelpers.GetMatrix4x4FromDaldarixMatrix34(Matrix34.Identity);
            scenePhysX.AddActor(_rigidStatic);
        }
        /// <summary>
        /// These hooks do nothing, because a static actor needs no per-step input and no transform
        /// write-back.
        /// </summary>
        public void UpdateTransforms(ITransientDataChanger transientDataChanger)
        {

        }
        public void FirstUpdate()
        {
           
        }
        public void PreUpdate(float timeStep)
        {
            
        }
        public void ShutDown()
        {
            
        }
    }
}
