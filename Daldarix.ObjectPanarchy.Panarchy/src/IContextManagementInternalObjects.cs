/*
 * Gives the internals of a context access to the static context locator helper and to an
 * UberBuildTrace used for build tracing.
 */
using Daldarix.ObjectPanarchy.Panarchy.Builder;
using Daldarix.ObjectPanarchy.Panarchy.Misc;
using Daldarix.ObjectPanarchy.Panarchy.Threads;
namespace Daldarix.ObjectPanarchy.Panarchy
{
    public interface IContextManagementInternalObjects
    {
        IStaticContextLocatorHelper StaticContextLocatorHelper { get; }

        UberBuildTrace ThreadBuildTrace { get; }
    }
}
