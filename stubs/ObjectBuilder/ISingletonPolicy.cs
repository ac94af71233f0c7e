// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: says whether one instance of a type is kept in the locator.
namespace Microsoft.Practices.ObjectBuilder
{
    public interface ISingletonPolicy : IBuilderPolicy
    {
        bool IsSingleton { get; }
    }
}
