// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: marker of every policy kept in a PolicyList.
namespace Microsoft.Practices.ObjectBuilder
{
    public interface IBuilderPolicy
    {
    }
}
