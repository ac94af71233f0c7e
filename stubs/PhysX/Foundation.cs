// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the engine's root object, holding the error callback.
using System;

namespace PhysX
{
    public class Foundation : IDisposable
    {
        public Foundation(ErrorCallback errorCallback)
        {
            ErrorCallback = errorCallback;
        }

        public ErrorCallback ErrorCallback { get; }

        public void Dispose()
        {
        }
    }
}
