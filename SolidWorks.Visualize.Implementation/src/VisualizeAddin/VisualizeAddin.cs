using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.ObjectPanarchy.Panarchy;
using MachineSetupInformationCommon;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swpublished;
using SolidWorks.Visualize.Implementation.Context;
using SolidWorks.Visualize.Interfaces;

namespace VisualizeAddin
{
    /// <summary>
    /// The add-in the host loads: on connect it builds the add-in's contexts, and it hands out the add-in
    /// manager that works on the host's active document. Clients reach it through the host by its full
    /// class name.
    /// </summary>
    [ComVisible(true)]
    [Guid("5C0B3D36-64A8-4C4E-9D0C-3E9F4AE0B5D1")]
    public class VisualizeAddin : ISwAddin, IVisualizeAddin
    {
        public const string VisExeFile = "SLDWORKSVisualize.exe";

        private static string _visExe;

        private ISldWorks _swApp;
        private IContextManager _contextManager;
        private IVisualizeAddinShellContext _shellContext;
        private IVisualizeAddinDocumentContext _documentContext;

        /// <summary>
        /// The application's exe: the one set last while it exists, else the one of the installed release, else
        /// null.
        /// </summary>
        public static string VisExe
        {
            get
            {
                if (_visExe != null && File.Exists(_visExe))
                {
                    return _visExe;
                }
                var installDir = new DetectSolidWorksVisualizeInstalls().GetVersionSpecificInstallDir(Release);
                var exePath = string.IsNullOrEmpty(installDir) ? null : Path.Combine(installDir, VisExeFile);
                if (exePath != null && File.Exists(exePath))
                {
                    return _visExe = exePath;
                }
                Log.Error("Unable to locate the Visualize executable of release {0}", Release);
                return null;
            }
            set { _visExe = value; }
        }

        /// <summary>
        /// The release of the application this add-in belongs to.
        /// </summary>
        public static string Release { get; set; } = "2026";

        public static string AssemblyDirectory
        {
            get
            {
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        public bool ConnectToSW(object ThisSW, int Cookie)
        {
            _swApp = (ISldWorks)ThisSW;
            _swApp.SetAddinCallbackInfo(0, this, Cookie);

            _contextManager = ContextManager.CreateStandaloneManager();
            _contextManager.PromoteDefault<IVisualizeAddinBootstrapContext>();
            _shellContext = _contextManager.PromoteDefault<IVisualizeAddinShellContext>();
            _documentContext = _shellContext.CreateChildContext<IVisualizeAddinDocumentContext>();
            Log.Info("VisualizeAddin connected");
            return true;
        }

        public bool DisconnectFromSW()
        {
            _documentContext?.Dispose();
            _shellContext?.Dispose();
            _documentContext = null;
            _shellContext = null;
            _contextManager = null;
            _swApp = null;
            Log.Info("VisualizeAddin disconnected");
            return true;
        }

        /// <summary>
        /// The add-in manager, set to the host's active document.
        /// </summary>
        public IVisualizeAddinManager GetAddinManager()
        {
            var manager = (SolidWorks.Visualize.Implementation.VisualizeAddinManager)_documentContext.VisualizeAddinManager;
            manager.ModelDoc = (ModelDoc2)_swApp.ActiveDoc;
            return manager;
        }
    }
}
