/*
 * Bundles a render object and a scene object behind one disposable context; each of the two is
 * also disposable on its own.
 */
using System;

namespace Daldarix.Common.Interfaces.Dali
{
    public interface IDaliContext : IDisposable
    {
        IDaliRender DaliRender { get; }

        IDaliScene DaliScene { get; }
    }
}
