// Stand-in for the renderer class of the native neuray library (not to be had): the library is absent, so creating a renderer fails as every call into it does.
using System;

namespace Daldarix.Raytrace.Iray
{
    public class Renderer : IDisposable
    {
        public event EventHandler<EventArgs> Event;

        public Renderer(string scene, string rendererType, bool batching)
        {
            throw new DllNotFoundException("Neuray");
        }

        public int Render(IntPtr renderTarget, bool invalidate)
        {
            throw new DllNotFoundException("Neuray");
        }

        public int Iterations()
        {
            throw new DllNotFoundException("Neuray");
        }

        public void SetOption(string name, object value)
        {
            throw new DllNotFoundException("Neuray");
        }

        public void Cancel(bool quickStop)
        {
            throw new DllNotFoundException("Neuray");
        }

        public void Dispose()
        {
        }
    }
}
