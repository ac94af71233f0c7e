/*
 * Loads a module by name, with an isAxf flag, into a disposable IMdlModuleInfo.
 */
using System;

namespace Daldarix.Common.Interfaces.Neuray
{
    public interface IMdlImporter : IDisposable
    {
        IMdlModuleInfo ImportMdlModuleInfo(string moduleName, bool isAxf);
    }
}
