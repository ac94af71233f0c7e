/*
 * Wraps one scene importer plugin in its own WCF service so a client in another process can load a
 * file and pull its scene tree and node data. Before a tree is sent, every node's InternalData is
 * swapped for a fresh Guid key and the real object is kept in internalDataCache. When nodes come
 * back for FetchData, the whole tree is walked from the root and the keys are swapped back, so the
 * importer sees its own objects again. Load, Unload and Shutdown empty the cache, so keys resolve
 * only for the scene loaded since the last such call. Hosts lists every service started, for the
 * admin service and for shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.PlugIns.Remote;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Exceptions;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.Exchange.PluginHost {
  /// <summary>
  /// One instance per host, called one request at a time, so internalDataCache needs no locking.
  /// The object graph limit is lifted so a whole scene tree can be serialised in a single reply.
  /// </summary>
  [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.Single,
    ConcurrencyMode = ConcurrencyMode.Single,
    IncludeExceptionDetailInFaults = true,
    MaxItemsInObjectGraph = Int32.MaxValue)]
  public class ImporterService : IImporterService, IPingableService {

    private static readonly ILog Log;

    /// <summary>
    /// Started hosts in creation order. AdminService reads this list to avoid duplicates and to
    /// list endpoints, and every host in it is closed at application exit.
    /// </summary>
    internal static List<ServiceHost> Hosts { get; private set; }
    internal ISceneImporter Importer { get; private set; }
    /// <summary>
    /// Used to work around the fact that WCF can't handle serialisation of self-referencing
    ///  object structures (as is taken care of by SceneNodes' InternalData in Exchangelib)
    /// </summary>
    private readonly Dictionary<Guid, object> internalDataCache;

    #region static

    static ImporterService() {
      Log = LogManager.GetLogger();
      Hosts = new List<ServiceHost>();
    }

    #endregion

    #region .ctor

    /// <summary>
    /// Private, so instances come only from CreateAndStartNewService, which binds each one to its
    /// own host.
    /// </summary>
    private ImporterService(ISceneImporter importer) {
      Importer = importer;
      internalDataCache = new Dictionary<Guid, Object>();
    }

    #endregion

    #region IPingableService

    public long Ping(long tickCount) {
      return Environment.TickCount;
    }

    #endregion

    #region IImporterService

    public string GetImporterTypeName() {
      return Importer.GetType().Name;
    }

    public List<string> GetAssemblySubfiles() {
      return Importer.AssemblySubfiles;
    }

    public List<ImportWarning> GetWarningMessages() {
      return Importer.GetWarningMessages();
    }

    public SceneImporterInfo GetSceneImporterInfo() {
      Log.Debug("GetSceneImporterInfo requested.");
      return Importer.SceneImporterInfo;
    }

    public Matrix34 GetCoordinateSystemMatrix() {
      Log.Debug("GetCoordinateSystemMatrix requested.");
      return Importer.CoordinateSystemMatrix;
    }

    /// <exception cref="FaultException{LocalizedImportException}"></exception>
    public bool Load(string filename, MeshRefinementData meshRefinementData) {
      Log.Debug("Load requested.");
      // Keys handed out for the previous scene stop resolving once a new file is loaded.
      internalDataCache.Clear();
      try {
        return Importer.Load(filename, meshRefinementData, HandleProgressDummy);
      } catch (LocalizedImportException e) {
        // Wrapping the exception as a typed fault lets the client receive the
        // LocalizedImportException; other exceptions reach the client as untyped faults with
        // details included.
        throw new FaultException<LocalizedImportException>(e);
      }
    }

    /// <exception cref="FaultException{LocalizedImportException}"></exception>
    public bool preLoad(string filename) {
      Log.Debug("preLoad requested.");
      try {
        return Importer.preLoad(filename);
      } catch (LocalizedImportException e) {
        throw new FaultException<LocalizedImportException>(e);
      }
    }

    public void Unload() {
      Log.Debug("Unload requested.");
      internalDataCache.Clear();
      Importer.Unload();
    }

    /// <summary>
    /// The root node of the scene tree
    /// </summary>
    /// <returns></returns>
    public SceneNode FetchTree() {
      Log.Debug("FetchTree requested.");
      var root = Importer.FetchTree();
      // The tree goes out with Guid keys in InternalData, while the real objects stay in the cache
      // until the next Load, Unload or Shutdown.
      RemoveInternalDataRecursive(root);

      return root;
    }

    public SceneNode FetchTreeFromConfig(string configName) {
      Log.Debug("FetchTreeFromConfig requested.");
      var root = Importer.FetchTree(configName);
      RemoveInternalDataRecursive(root);

      return root;
    }

    public IDictionary<string, SceneNode> FetchRootNodeList() {
      Log.Debug("FetchRootNodeList requested.");
      var roots = Importer.FetchRootNodeList();
      // Each root is stripped on its own, but the keys of all roots share one cache.
      foreach (var root in roots.Values) {
        RemoveInternalDataRecursive(root);
      }

      return roots;
    }

    public SceneNodeData FetchData(SceneNode node) {
      Log.Debug("FetchData(single node) requested.");
      // Restore internal Data of complete tree, FetchData expects it!
      var root = node;
      // Climbs Parent links so the whole tree containing the node gets its keys swapped back, not
      // just the node's own subtree.
      while (root.Parent != null) {
        root = root.Parent;
      }
      RestoreInternalDataRecursive(root);

      return Importer.FetchData(node);
    }

    public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes) {
      Log.Debug("FetchData(multi node) requested.");
      // An empty list returns an empty result without calling the importer.
      if(nodes.Count == 0) {
        return new Dictionary<SceneNodeId, SceneNodeData>();
      }

      // Restore internal Data of complete tree, FetchData expects it!
      var root = nodes.First();
      while(root.Parent != null) {
        root = root.Parent;
      }
      RestoreInternalDataRecursive(root);

      return Importer.FetchData(nodes);
    }

    public void Shutdown() {
      Log.Debug("Shutdown requested.");
      internalDataCache.Clear();
      Importer.Shutdown();
    }

    #endregion

    /// <exception cref="InvalidOperationException"></exception>
    internal static void CreateAndStartNewService(ISceneImporter importer) {
      string importerTypeName = importer.GetType().Name;
      var service = new ImporterService(importer);
      Log.Info("Starting Importer Service for Type \"" + importerTypeName + "\"...");
      var host = new ServiceHost(service, new Uri("net.pipe://localhost/BSPluginHost" + System.Diagnostics.Process.GetCurrentProcess().Id));
      host.AddServiceEndpoint(typeof(IImporterService), RemotePluginConsts.BINDING_IMPORTER, "ImporterServices/" + importerTypeName);
      host.Open();
      // Added only after Open returns, so a host that fails to open is never tracked.
      Hosts.Add(host);
      Log.Info("Importer service running on " + host.Description.Endpoints.First().Address);
    }

    /// <summary>
    /// Load needs a progress callback, and this one discards every report.
    /// </summary>
    private void HandleProgressDummy(float currentProgress, string message) {
    }

    private void RemoveInternalDataRecursive(SceneNode currentNode) {
      // recurse first to minimize chaches (of parent, then child) at once
      foreach (var child in currentNode.Children) {
        RemoveInternalDataRecursive(child);
      }

      // Example: root R with one child C. C is handled first and gets key g1, then R gets g2,
      // leaving two cache entries and both nodes holding only Guids.
      Guid key = Guid.NewGuid();
      internalDataCache[key] = currentNode.InternalData;
      currentNode.InternalData = key;
    }

    private void RestoreInternalDataRecursive(SceneNode currentNode) {
      // recurse first to restore children first, then parents
      foreach (var child in currentNode.Children) {
        RestoreInternalDataRecursive(child);
      }

      // A Guid marks a value swapped out earlier. A key missing from the cache, as after Load has
      // cleared it, leaves the Guid in place and logs a warning.
      if(currentNode.InternalData is Guid) {
        var guid = (Guid)currentNode.InternalData;
        if(internalDataCache.TryGetValue(guid, out object value)) {
          currentNode.InternalData = internalDataCache[guid];
        } else {
          Log.Warn("Didn't find cached InternalData for " + currentNode);
        }
      } else if (currentNode.InternalData != null) {
        Log.Warn("Found unexpected InternalData (Type "
          + currentNode.InternalData.GetType() + " ) in " + currentNode);
      }
    }
  }
}
