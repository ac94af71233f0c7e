/*
 * Debug-only hooks that open the just-in-time debugger launch prompt. One does so unconditionally
 * when no debugger is attached, and the other only when an opt-in switch is found for the running
 * program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace Daldarix.Common.Base.Diagnostics
{
    public static class DebugHelper
    {
        [Conditional("DEBUG")]
        public static void AllowDebuggerToAttach()
        {
           if (!Debugger.IsAttached)
           {
              // The fallback name is used if the entry assembly's file name comes back null.
              var appName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) ?? "Daldarix Application";
              // For example, an entry assembly "My App.exe" yields the switch name "DEBUG_MY_APP".
              appName = $"DEBUG_{appName.Replace(' ', '_').ToUpper()}";

              var envVar = Environment.GetEnvironmentVariable(appName);
              var flagFileExists = File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) ?? ".", appName));

              // Either an environment variable with that name, whatever its value, or a file with
              // that name beside the entry assembly triggers the launch.
              if (envVar != null || flagFileExists)
              {
                 Debugger.Launch();
              }
           }
        }
        [Conditional("DEBUG")]
        public static void DebuggerAttach()
        {
            if (!Debugger.IsAttached)
            {
                Debugger.Launch();
            }
        }
    }
}
