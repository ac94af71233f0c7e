/*
 * Disposable renderer with two steps, Setup and DoRender, each reporting success as a bool.
 */
using System;

namespace Daldarix.Common.Interfaces.Dali
{
    public interface IDaliRender : IDisposable
    {
        bool Setup();
        bool DoRender();
    }
}
