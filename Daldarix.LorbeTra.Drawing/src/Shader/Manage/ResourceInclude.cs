/*
 * Resolves HLSL include requests by loading the named file from resources embedded in this
 * assembly. Open picks a resource-name prefix from the file extension and returns the matching
 * manifest stream, or null if there is none. Close and Dispose do nothing.
 */
using SharpDX.D3DCompiler;
using System;
using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Shader.Manage
{

    public class ResourceInclude : Include
    {


        /// <summary>
        /// The include interface requires this property. This class never reads or writes it.
        /// </summary>
        public System.IDisposable Shadow { get; set;}

        /// <summary>
        /// The extension test is exact and case-sensitive. Any other extension leaves the prefix
        /// empty, so the bare file name is looked up. The type and parentStream arguments are not
        /// used.
        /// </summary>
        public System.IO.Stream Open(IncludeType type, string fileName, System.IO.Stream parentStream)
        {
            // This is the assembly that contains this class, so only resources embedded alongside
            // it can be found.
            Assembly _currentAssembly = Assembly.GetExecutingAssembly();

            string path = "";

            string extension = System.IO.Path.GetExtension(fileName);

            if(extension == ".fx")
            {
                path = "Daldarix.LorbeTra.Drawing.Shader.FX.";
            }
            else if (extension == ".hlsl")
            {
                path = "Daldarix.LorbeTra.Drawing.Shader.ComputeFX.";
            }

            // For example, "light.fx" becomes "Daldarix.LorbeTra.Drawing.Shader.FX.light.fx".
            // GetManifestResourceStream returns null when no resource has that name.
            string resourceName = path + fileName;

            System.IO.Stream stream_ = _currentAssembly.GetManifestResourceStream(resourceName);

            return stream_;
        }

        public void Close(System.IO.Stream stream)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
