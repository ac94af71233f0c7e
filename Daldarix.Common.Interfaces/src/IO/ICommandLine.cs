/*
 * Exposes the executable name and the values given for a named option or for the default option,
 * each as a list of strings.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Daldarix.Common.Interfaces.IO
{
    [Obfuscation(Exclude = true)]
    public interface ICommandLine
    {
        string ExecutableName { get; }

        IList<string> GetDefaultOption();

        IList<string> GetOption(string option);        
    }
}
