/*
 * Declares the physics services a hierarchical document context exposes: the PhysX engine wrapper,
 * the physics manager, geometry and collision helpers, the earthquake effect, the physics manager
 * data model and the simulation state changer. Each property is read-only and carries an
 * Implementation attribute naming the concrete class paired with it. Swapping a service therefore
 * means changing the type in that attribute.
 */
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Animation.Physics.Manage;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.Common.Animation.Physics.Contexts
{
    public interface IPhysicsDocumentContext : IHierarchicalContext
    {
        [Implementation(typeof(PhysXDotNetEngine))]
        IPhysXDotNetEngine PhysXDotNetEngine { get; }

        [Implementation(typeof(PhysicsManager))]
        IPhysicsManager PhysicsManager { get; }

        [Implementation(typeof(PhysicsHelpers))]
        IPhysicsHelpers PhysicsHelpers { get; }

        [Implementation(typeof(CollisionHelper))]
        ICollisionHelper CollisionHelper { get; }

        [Implementation(typeof(EarthquakeEffect))]
        IEarthquakeEffect EarthquakeEffect { get; }

        [Implementation(typeof(Daldarix.Common.DataModel.PhysicsManagerDataModel))]
        IPhysicsManagerDataModel PhysicsManagerDataModel { get; }

        [Implementation(typeof(LorbeTra.Manipulate.Manage.SimulationStateDataChanger))]
        ISimulationStateDataChanger _simulationStateDataChanger { get; }
    }
}
