using System;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// This interface defines the contract to import an MDL file into our MDL materials library.
    /// </summary>
    public interface IMdlImporter : IDisposable
    {
        /// <summary>
        /// Imports an MDL file or axf file and returns an instance of IMdlModuleInfo. 
        /// </summary>
        /// <param name="moduleName">The module's name</param>
        /// <param name="isAxf">Whether or not this is an axf file</param>
        /// <returns></returns>
        IMdlModuleInfo ImportMdlModuleInfo(string moduleName, bool isAxf);
    }
}
