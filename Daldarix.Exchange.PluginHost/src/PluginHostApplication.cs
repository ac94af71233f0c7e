/*
 * Entry point of the plugin host process. It parses the command line, names its log after the
 * parent process, hooks the parent's exit, optionally trims the environment, starts the admin
 * service and then blocks on ShutdownEvent. Shutdown, called by the parent-exit hook or by the
 * admin service, sets that event, after which Main closes every service host and returns. The log
 * field is null until SetLogfileAccordingToParent runs, so nothing may log before that call.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.PlugIns.Utils;

namespace Daldarix.Exchange.PluginHost {
  internal class PluginHostApplication {


    /// <summary>
    /// These variables will be ignored when removing environment variables. Otherwise,
    /// the host can't start anymore due to missing variables.
    /// Other systems might or might not differ slightly
    /// </summary>
    private static readonly string[] HiddenSystemEnvVars = new[] {
      "ALLUSERSPROFILE",
      "APPDATA",
      "CD",
      "CLIENTNAME",
      "CMDCMDLINE",
      "CMDEXTVERSION",
      "COMMONPROGRAMFILES",
      "COMPUTERNAME",
      "COMSPEC",
      "DATE",
      "ERRORLEVEL",
      "HOMEDRIVE",
      "HOMEPATH",
      "LOCALAPPDATA",
      "LOGONSERVER",
      "NUMBER_OF_PROCESSORS",
      "OS",
      "PATH",
      "PATHEXT",
      "PROCESSOR_ARCHITECTURE",
      "PROCESSOR_IDENTIFIER",
      "PROCESSOR_LEVEL",
      "PROCESSOR_REVISION",
      "PROGRAMFILES",
      "PROMPT",
      "RANDOM",
      "SESSIONNAME",
      "SYSTEMDRIVE",
      "SYSTEMROOT",
      "TEMP",
      "TIME",
      "TMP",
      "USERDNSDOMAIN",
      "USERDOMAIN",
      "USERNAME",
      "USERPROFILE",
      "WINDIR",
    };

    /// <summary>
    /// Manual reset keeps the event set once signalled, so the wait still ends if Shutdown is
    /// called before Main starts waiting, or is called twice.
    /// </summary>
    private static readonly EventWaitHandle ShutdownEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
    private static ILog log = null;

    public static void Main(string[] args) {
      var parent = ParentProcessUtils.GetParentProcess();
      bool resetEnvVars = false;
      int parentPid = -1;
      try {
        for (int i = 0; i < args.Length; ++i) {
          if (args[i] == "--parentPID") {
            // A trailing --parentPID with no value throws IndexOutOfRangeException, and a
            // non-numeric value throws FormatException; both print the usage text and exit. The
            // value itself is visited on the next round and matches neither flag.
            parentPid = Convert.ToInt32(args[i + 1], CultureInfo.InvariantCulture);
          }
          if (args[i] == "--resetEnvironmentVars") {
            resetEnvVars = true;
          }
        }
      } catch (FormatException) {
        Console.Out.WriteLine("Invalid args. Usage: \"VelroRo.Exchange.PluginHost.exe [--parentPID 1234] [--resetEnvironmentVars]\"");
        return;
      } catch (IndexOutOfRangeException) {
        Console.Out.WriteLine("Invalid args. Usage: \"VelroRo.Exchange.PluginHost.exe [--parentPID 1234] [--resetEnvironmentVars]\"");
        return;
      }
      // Early log init, parentPID would override this
      if (parentPid > 0) {
        // A positive --parentPID replaces the parent found from the process tree, while zero or a
        // negative value keeps it.
        parent = Process.GetProcessById(parentPid);
      }
      SetLogfileAccordingToParent(parent);

      try {
        //In "Win32 API Signals" mode, parent = process A
        //In "timeout" mode, parent = process B
        parent.EnableRaisingEvents = true;
        // The Exited handler only sets the shutdown event, so the main thread does the actual
        // closing.
        parent.Exited += (sender, eventArgs) => {
          log.Info("Parent process has teminated, shutting down.");
          Shutdown();
        };
      } catch (Exception) {
        // If the hook can't be attached, the host stops only when ShutdownHost is called.
        log.Warn("Couldn't attach Exit-Hook to parent process! This PluginHost won't terminate automatically.");
      }
      log.Info("Parent process is " + parent.ProcessName + ", PID=" + parent.Id);

      if (resetEnvVars) {
        // Done before any service or plugin is started, so importers loaded later see the trimmed
        // environment.
        ResetProcessEnvironment();
      }

      // init own services
      AdminService.CreateAndStartService();

      // The main thread blocks here while WCF dispatches incoming calls on other threads.
      ShutdownEvent.WaitOne();

      // Attempt a clean shutdown of services before terminating
      CloseAllServices(5000);

      log.Info("Exiting.");
    }

    /// <summary>
    /// Shut down the application
    /// </summary>
    public static void Shutdown() {
      ShutdownEvent.Set();
    }

    private static void SetLogfileAccordingToParent(Process parent) {
      // Example: parent process Editor and own PID 5200 give the application name "Editor -
      // PluginHost.5200". A trailing .exe on the parent name is cut off first.
      string own = "PluginHost." + Process.GetCurrentProcess().Id;
      string parentName = parent.ProcessName;
      if (parentName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) {
        parentName = parentName.Substring(0, parentName.Length - 4);
      }
      LogManager.AppNameOverride = parentName + " - " + own;
      log = LogManager.GetLogger();
    }

    /// <summary>
    /// Removes all environment vars of the own process, except those belonging to system/
    ///  Explorer defaults. Leaves vars that have been manually added.
    /// </summary>
    private static void ResetProcessEnvironment() {
      IDictionary processVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
      IDictionary userVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
      IDictionary machineVars = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);

      log.Debug("Resetting environment vars to System/user default.");

      // Iterates the snapshot returned above, so deleting from the live environment doesn't
      // disturb the loop. A variable is removed only if it exists at neither user nor machine
      // level and its upper-cased name is not in HiddenSystemEnvVars. For example, a variable set
      // only by the parent is removed, while PATH is kept. Variables that exist at user or machine
      // level keep their current process value.
      foreach (var varname in processVars.Keys) {
        // don't remove if found in others
        if (!userVars.Contains(varname) && !machineVars.Contains(varname)
            // remove those only removeable from process level if not found in config file
            && !HiddenSystemEnvVars.Contains(((string)varname).ToUpperInvariant())) {
          log.Debug("Removing var " + varname);
          Environment.SetEnvironmentVariable((string)varname, null, EnvironmentVariableTarget.Process);
        }
      }
    }

    private static void CloseAllServices(long timeoutMs) {
      // Union merges the admin host with all importer hosts, dropping any host listed twice.
      var allSvc = new []{ AdminService.Host }.Union(ImporterService.Hosts).ToList();
      foreach(var host in allSvc) {
        if(host.State != CommunicationState.Closed) {
          host.Close();
        }
      }
      // Polls every 200 ms until all hosts report Closed. With the 5000 ms passed by Main, this
      // gives up after about 25 polls and returns anyway.
      long startTick = Environment.TickCount;
      while(allSvc.Any(s => s.State != CommunicationState.Closed)) {
        Thread.Sleep(200);
        if (Environment.TickCount - startTick > timeoutMs) {
          log.Debug("Services didn't shut down for " + timeoutMs + "ms, exiting now.");
          return;
        }
      }
    }
  }
}
