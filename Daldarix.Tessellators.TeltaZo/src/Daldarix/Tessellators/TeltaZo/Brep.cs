/*
 * Wraps a native IwBrep pointer for managed code, keeping a context pointer derived from it, and
 * calls DeleteNativeBrep on explicit disposal.
 */
using Daldarix.Exchange;
using System;
using System.Runtime.InteropServices;

namespace Daldarix.Tessellators.TeltaZo
{
    public partial class Brep: IDisposable
    {
        unsafe private IwBrep* brep;
        unsafe private IwContext* context;

        public override string ToString()
        {
            return "Brep";
        }

        unsafe public Brep(IwBrep* brep)
        {
            this.brep = brep;
            // The context is derived from the brep once, at construction.
            context = Module1.ewx((IwObject*)brep);
        }

        unsafe public IwBrep* GetIwBrep()
        {
            return brep;
        }


        #region IDisposable Members

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only Dispose(true) calls DeleteNativeBrep; a call with false does nothing.
            if (disposing)
            {
                DeleteNativeBrep();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
