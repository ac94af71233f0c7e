using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Common.AppFramework.Environment
{
    /// <summary>
    /// Parses the process arguments. An argument starting with '-' names an option (case
    /// ignored) and the arguments after it are its values; the arguments before the first option
    /// are the default option. For example "a.svpj -import b.obj c.obj -notray" gives the default
    /// option a.svpj, import b.obj and c.obj, and notray with no values.
    /// </summary>
    public class CommandLine : ICommandLine
    {
        private readonly List<string> defaultOption = new List<string>();
        private readonly Dictionary<string, List<string>> options = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public CommandLine(IRuntimeEnvironment runtimeEnvironment)
        {
            ExecutableName = Path.GetFileName(System.Environment.GetCommandLineArgs()[0]);

            var values = defaultOption;
            foreach (var argument in runtimeEnvironment.CommandLineArguments)
            {
                if (argument.Length > 1 && argument[0] == '-')
                {
                    var name = argument.TrimStart('-');
                    if (!options.TryGetValue(name, out values))
                    {
                        values = new List<string>();
                        options.Add(name, values);
                    }
                }
                else
                {
                    values.Add(argument);
                }
            }
        }

        public string ExecutableName { get; }

        public IList<string> GetDefaultOption()
        {
            return defaultOption;
        }

        /// <summary>
        /// Null when the option was not given, else its values (empty for a bare switch).
        /// </summary>
        public IList<string> GetOption(string option)
        {
            List<string> values;
            return options.TryGetValue(option, out values) ? values : null;
        }
    }
}
