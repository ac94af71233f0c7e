// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: the stages a build passes through, in order.
namespace Microsoft.Practices.ObjectBuilder
{
    public enum BuilderStage
    {
        PreCreation,
        Creation,
        Initialization,
        PostInitialization
    }
}
