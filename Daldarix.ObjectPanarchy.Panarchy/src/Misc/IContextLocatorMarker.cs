/*
 * A disposable marker, returned when a context is pushed, that exposes the pushed context.
 */
using System;
namespace Daldarix.ObjectPanarchy.Panarchy.Misc
{
    public interface IContextLocatorMarker : IDisposable
    {
        IContext Context { get; }
    }
}
