namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// An object that carries the hierarchical context it belongs to.
    /// </summary>
    public interface IHierarchicalContextProvider : IContextProvider<IHierarchicalContext>
    {
    }
}
