/*
 * Runs the host process's administrative WCF endpoint, through which a client loads plugin
 * assemblies, lists the importer endpoints now being served, and asks the host to exit. Loading a
 * plugin starts one ImporterService host for each importer type not already served.
 * GetAvailablePlugins finds those hosts by matching each running service's importer type against
 * the loaded plugins. CreateAndStartService must run once at startup, and its Host is kept static
 * so the application can close it at shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.PlugIns;
using Daldarix.Common.PlugIns.Remote;
using Daldarix.Exchange.Scene.Interfaces;

namespace Daldarix.Exchange.PluginHost {
  /// <summary>
  /// Single instance and single concurrency mean one AdminService object answers every call, one
  /// call at a time, so the loops over ImporterService.Hosts never run alongside another admin
  /// request.
  /// </summary>
  [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Single,
    IncludeExceptionDetailInFaults = true)]
  public class AdminService : IAdminService, IPingableService {

    private static readonly ILog Log = LogManager.GetLogger();

    internal static ServiceHost Host { get; private set; }

    #region IPingableService

    /// <summary>
    /// Answers with the host's own tick count, so a reply shows the process is alive and serving.
    /// </summary>
    public long Ping(long tickCount) {
      return Environment.TickCount;
    }

    #endregion

    #region IAdminService

    /// <exception cref="FaultException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="System.Security.SecurityException"></exception>
    public bool LoadPlugin(string pluginPath) {
      Log.Debug("LoadPlugin was requested: " + pluginPath);
      // Load plugin
      if (!PlugInStore.LoadSinglePlugin(pluginPath, true)) {
        // Nothing is started when the store reports that loading failed.
        return false;
      }
      // For imports, create and start new ImporterService
      foreach (var plugin in PlugInStore.GetLoadedPlugins(typeof(ISceneImporter))) {
        // Every loaded importer plugin is checked, not just the new one. A type already served by
        // an opened or opening host is skipped, so repeated loads never start a second service for
        // the same importer type.
        if (ImporterService.Hosts.Any(h => (h.State == CommunicationState.Opened || h.State == CommunicationState.Opening)
            && h.SingletonInstance is ImporterService && ((ImporterService)h.SingletonInstance).Importer.GetType() == plugin.Type)) {
          continue;
        }
        ImporterService.CreateAndStartNewService(plugin.CreateInstance<ISceneImporter>());
      }
      return true;
    }

    public void ShutdownHost() {
      Log.Debug("ShutdownHost was requested.");
      // Only signals the main thread, so this returns before the services are closed.
      PluginHostApplication.Shutdown();
    }

    /// <summary>
    /// Get a Dictionary with the service addresses (as URIs) of all currently hosted
    ///  Importer Services and their friendly names.
    /// </summary>
    /// <returns>Service addresses as keys, friendly names as values.</returns>
    public Dictionary<Uri, string> GetAvailablePlugins() {
      Log.Debug("GetAvailablePlugins was requested.");
      Dictionary<Uri, string> dict = new Dictionary<Uri, string>();
      foreach (var plugin in PlugInStore.GetLoadedPlugins(typeof(ISceneImporter))) {
        foreach (var host in ImporterService.Hosts) {
          if (host.State == CommunicationState.Opened || host.State == CommunicationState.Opening) {
            var service = (host.SingletonInstance as ImporterService);
            if (service != null && service.Importer.GetType() == plugin.Type) {
              dict[host.Description.Endpoints.First().Address.Uri] = plugin.FriendlyName;
            }
          }
        }
      }
      return dict;
    }

    #endregion

    internal static void CreateAndStartService() {
      // base address for all service (instances)
      Log.Info("Starting Admin service...");
      // The base address carries this process's ID, giving each host process its own pipe address;
      // the endpoint becomes .../BSPluginHost<pid>/AdminService.
      Host = new ServiceHost(
        typeof(AdminService), 
        new Uri("net.pipe://localhost/BSPluginHost" + System.Diagnostics.Process.GetCurrentProcess().Id));
      Host.AddServiceEndpoint(typeof(IAdminService), RemotePluginConsts.BINDING_ADMIN, "AdminService");
      Host.Open();
      Log.Info("Admin Service running on " + Host.Description.Endpoints.First().Address);
    }
  }
}
