/*
 * Sets up a context from its factory, its definition and the internal objects, with buildAutos
 * passed along.
 */
using Daldarix.ObjectPanarchy.Panarchy.Container;
namespace Daldarix.ObjectPanarchy.Panarchy
{
    public interface IInitializeContext
    {
        void Initialize(IContextFactory contextFactory, IContextDefinition contextDefinition, IContextManagementInternalObjects iObjects, bool buildAutos);
        /// <summary>
        /// This overload also takes the parent context; the other takes none.
        /// </summary>
        void Initialize(IContextFactory contextFactory, IContext parent, IContextDefinition contextDefinition, IContextManagementInternalObjects iObjects, bool buildAutos);
    }
}
