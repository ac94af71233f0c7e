/*
 * Wraps a native Avi object behind a managed IDisposable. The constructor allocates eight bytes,
 * passes them to Module1.hl and keeps the returned pointer, which later calls pass to Module1
 * functions. Create and AddFrame copy their path strings to ANSI in unmanaged memory for the
 * native call and free that copy afterward. Dispose passes the object to Module1.hp, frees a
 * pointer stored in its first eight bytes, calls AVIFileExit, frees the object and clears the
 * field.
 */
using System;
using System.Runtime.InteropServices;
using Daldarix.Common.Interfaces.Offline;

namespace Daldarix.LorbeTra.AviWriter
{
    public class AviWrapper : IDisposable
    {
        private unsafe Avi* avi;
        public unsafe AviWrapper()
        {
            Avi* ptr = (Avi*)Module1.@new(8uL);

            try
            {
                Avi* value;
                // A null allocation leaves avi null; the catch frees ptr and rethrows only if hl
                // throws, so a failed constructor keeps nothing.
                if (ptr != null)
                {
                    value = Module1.hl(ptr);

                }
                else
                {
                    value = null;
                }
                avi = value;
            }
            catch
            {
                Module1.delete(ptr);
                throw;
            }
        }

        private unsafe void ReleaseAvi()
        {
            Avi* ptr = avi;

            if (ptr != null)
            {
                Module1.hp(ptr);
                // The first eight bytes hold a separate native pointer, freed before the object
                // that contains it.
                Module1.delete(*(long*)ptr);
                Module1.AVIFileExit();
                Module1.delete(ptr);
            }

            // Clearing the field makes a second release skip the native calls.
            avi = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Create(string aviPath, int width, int height, float framesPerSecond, AviEncodingOptions encodingOptions)
        {
            IntPtr aviPathHandle = Marshal.StringToHGlobalAnsi(aviPath);

            sbyte* aviPath2 = (sbyte*)(void*)aviPathHandle;
            // The pointer Module1.hv returns for the options is owned here and deleted after the
            // call unless it is null.
            AviEncodingInformation* ptr = Module1.hv(encodingOptions);

            bool result = Module1.ho(avi, aviPath2, width, height, framesPerSecond, ptr);
            Marshal.FreeHGlobal(aviPathHandle);

            if (ptr != null)
            {
                Module1.delete(ptr);
            }

            return result;

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AddFrame(string path)
        {
            IntPtr pathHandle = Marshal.StringToHGlobalAnsi(path);

            sbyte* path2 = (sbyte*)(void*)pathHandle;

            // The finally frees the ANSI copy whether hq returns or throws.
            try
            {
                return Module1.hq(avi, path2);
            }
            finally
            {
                Marshal.FreeHGlobal(pathHandle);
            }
        }

        public unsafe void Close()
        {
            // The field is not cleared here, so Dispose later passes the same pointer to hp again.
            Module1.hp(avi);
        }

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Native memory is released only when disposing is true; with false nothing is freed.
            if (disposing)
            {
                Avi* ptr = avi;

                if (ptr != null)
                {
                    Module1.hp(ptr);
                    Module1.delete(*(long*)ptr);
                    Module1.AVIFileExit();
                    Module1.delete(ptr);
                }

                avi = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
