/*
 * Registers the boost service when this assembly is run through the installer. The process
 * installer runs it under the LocalSystem account, and the VizServiceInstaller supplies its name
 * and descriptive text and sets a delayed automatic start.
 */
using Daldarix.VizBoost.VizBoostService;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.VizBoost.NorvaTraBoostService
{
    /// <summary>
    /// RunInstaller(true) is what lets InstallHelper, called from VizBoostService.Main, find and
    /// run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;

        #region Constants
        const string BoostServiceString = "Boost Service";
        #endregion

        private ServiceProcessInstaller VizBoostServiceProcessInstaller;
        private VizServiceInstaller VizBoostServiceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.VizBoostServiceProcessInstaller = new ServiceProcessInstaller();
            this.VizBoostServiceInstaller = new VizServiceInstaller();

            // VizBoostServiceProcessInstaller  //Service Account and login info
            this.VizBoostServiceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem; 
            this.VizBoostServiceProcessInstaller.Password = null;
            this.VizBoostServiceProcessInstaller.Username = null;

            // VizBoostServiceInstaller //Service name/desc and recovery options
            this.VizBoostServiceInstaller.DelayedAutoStart = true;
            this.VizBoostServiceInstaller.Description = ProductVersionUtil.PublisherProductVersionName + " " + BoostServiceString;
            this.VizBoostServiceInstaller.DisplayName = ProductVersionUtil.PublisherProductVersionName + " " + BoostServiceString;
            this.VizBoostServiceInstaller.ServiceName = ProductVersionUtil.ServicePrefix + ".BoostService";
            this.VizBoostServiceInstaller.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {this.VizBoostServiceProcessInstaller, this.VizBoostServiceInstaller});
        }
    }
}
