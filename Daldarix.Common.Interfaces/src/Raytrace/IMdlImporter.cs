/*
 * Imports an MDL module by name, or reads only its module info; each call takes an isAxf flag.
 */
using System;

namespace Daldarix.Common.Interfaces.Raytrace
{
    public interface IMdlImporter : IDisposable
    {
        void ImportMdlModule(string moduleName, bool isAxf);

        IMdlModuleInfo ImportMdlModuleInfo(string moduleName, bool isAxf);
    }
}
