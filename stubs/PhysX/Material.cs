// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the friction and bounce of a surface, which only the simulation reads.
using System;

namespace PhysX
{
    public class Material : IDisposable
    {
        internal Material()
        {
        }

        public void Dispose()
        {
        }
    }
}
