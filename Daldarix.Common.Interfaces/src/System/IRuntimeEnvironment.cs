/*
 * Reports whether the process runs from a source tree, and its command-line arguments.
 */
namespace Daldarix.Common.Interfaces.System;

[global::System.Reflection.Obfuscation(Exclude = true)]
public interface IRuntimeEnvironment
{
    bool IsRunningFromSourceTree { get; }
    string[] CommandLineArguments { get; }
}
