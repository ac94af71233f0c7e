/*
 * Lets an object hold a context of a given type, which can be both read and replaced.
 */
namespace Daldarix.ObjectPanarchy.Panarchy
{
    public interface IContextProvider<TContext> where TContext : IContext
    {
        TContext Context { get; set; }
    }
}
