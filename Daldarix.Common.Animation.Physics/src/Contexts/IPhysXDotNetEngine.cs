using PhysX;

namespace Daldarix.Common.Animation.Physics.Contexts
{
    /// <summary>
    /// The PhysX engine of a document: InitalizePhysics creates the scene, Update steps it and
    /// ShutDown releases it.
    /// </summary>
    public interface IPhysXDotNetEngine
    {
        PhysX.Physics Physics { get; }

        Scene Scene { get; }

        void InitalizePhysics();

        void Update(float elapsedTime);

        void ShutDown();
    }
}
