/*
 * Lets one positionable data model take part in a PhysX scene. The bridge receives the model,
 * creates its physics objects in a scene and has first-update and per-step hooks. It writes
 * transforms back through a transient data changer and reports which models it changed.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Interfaces
{
    public interface IPhysicsNodeBridge
    {
        IEnumerable<IPositionableDataModel> ModifiedPositionableData { get; }

        void InitializePhysics(Scene scenePhysX, List<Float3> orgCylinderVertices, List<int> orgCylinderIndices);

        void UpdateTransforms(ITransientDataChanger transientDataChanger);

        void SetModel(IPositionableDataModel positionableDataModel);

        void FirstUpdate();

        void PreUpdate(float timeStep);

        void ShutDown();
    }
}
