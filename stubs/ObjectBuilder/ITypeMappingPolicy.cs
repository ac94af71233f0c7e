// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: policy that turns a requested key into the key to build.
namespace Microsoft.Practices.ObjectBuilder
{
    public interface ITypeMappingPolicy : IBuilderPolicy
    {
        DependencyResolutionLocatorKey Map(DependencyResolutionLocatorKey incomingKey);
    }
}
