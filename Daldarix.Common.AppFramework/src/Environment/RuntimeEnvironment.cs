using System;
using System.IO;
using System.Linq;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.AppFramework.Environment
{
    /// <summary>
    /// The process's arguments and whether it runs from a build of the source tree.
    /// </summary>
    public class RuntimeEnvironment : IRuntimeEnvironment
    {
        public RuntimeEnvironment()
        {
            CommandLineArguments = System.Environment.GetCommandLineArgs().Skip(1).ToArray();

            // A folder above the program's folder that holds a solution file is a source tree.
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null && !IsRunningFromSourceTree; folder = folder.Parent)
            {
                IsRunningFromSourceTree = folder.GetFiles("*.sln").Length > 0;
            }
        }

        public bool IsRunningFromSourceTree { get; }

        public string[] CommandLineArguments { get; }
    }
}
