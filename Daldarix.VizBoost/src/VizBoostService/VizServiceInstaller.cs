/*
 * Extends the standard service installer so that, once installation is committed, it runs the SC
 * command-line tool to set the service's failure action to restart. The handler is attached in the
 * constructor, so every instance configures recovery. A nonzero exit code from SC is logged and
 * thrown back to the install process.
 */
using Daldarix.Common.Base.Diagnostics;
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace Daldarix.VizBoost.VizBoostService
{
    
    public class VizServiceInstaller : ServiceInstaller
    {
        private static readonly ILog Log = LogManager.GetLogger();

        public VizServiceInstaller() : base()
        {
            Committed += VizServiceInstaller_Committed;
        }

        private void VizServiceInstaller_Committed(object sender, InstallEventArgs e)
        {
            // The second argument is 0, so the restart action gets a delay of 0 milliseconds.
            SetServiceFailureRecoveryMode(ServiceName, 0);
        }

        //method to set recovery options using SC utility
        private static void SetServiceFailureRecoveryMode(string serviceName, int minutesBeforeReset)
        {
            int exitCode;
            using (var process = new Process())
            {
                var psi = process.StartInfo;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.FileName = "SC";
                // Double quotes are removed so that the name can be wrapped in quotes on the
                // command line. A null name becomes empty.
                var quotedName = (serviceName ?? string.Empty).Replace("\"", string.Empty);
                // The value is multiplied by 60000 to give milliseconds, so 2 would give
                // restart/120000, while the failure count reset is fixed at 0.
                psi.Arguments = $@"failure ""{quotedName}"" reset= 0 actions= restart/{minutesBeforeReset * 60000}";
                process.Start();
                // The method waits for SC to finish so that its exit code can be checked.
                process.WaitForExit();
                exitCode = process.ExitCode;
            }

            if (exitCode != 0)
            {
                string msg = $"Service recovery configuration failed for service {serviceName}, exit code={exitCode}.";
                Log.ErrorFormat(msg);
                throw new Exception(msg);
            }

            Log.Info(@"Service Recovery successfully set for service " + serviceName);
        }
    }

}
