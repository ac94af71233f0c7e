using System;

namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// A context manager that is the thread's default only until it is disposed.
    /// </summary>
    public interface ITemporaryContextManager : IContextManager, IDisposable
    {
    }
}
