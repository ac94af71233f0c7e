/*
 * Exposes the singletons of a context, keyed by type, for inspection.
 */
using System;
using System.Collections.Generic;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    public interface IContextDebugInterface
    {
        Dictionary<Type, object> GetSingletons();
    }
}
