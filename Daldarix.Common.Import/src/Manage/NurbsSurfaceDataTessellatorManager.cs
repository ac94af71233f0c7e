/*
 * Collects NURBS surface tessellators and hands tessellation requests to one of them. Tessellators
 * come from plug-ins found on the provider's path when the object builder calls OnBuiltUp, or from
 * direct RegisterTessellator calls. Repeats are ignored and registration order is kept. Tessellate
 * delegates to the first registered tessellator. It turns that tessellator's progress reports into
 * tasks on the given progress state and adds its warnings to the shared user warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Mesh;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.PlugIns;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation.Interfaces;

using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Common.Import.Manage
{
    public class NurbsSurfaceDataTessellatorManager : INurbsSurfaceDataTessellatorManager, IBuilderAware
    {
        private readonly IUserWarnings userWarnings;
        private readonly IPluginPathProvider pluginPathProvider;

        public NurbsSurfaceDataTessellatorManager(IPluginPathProvider pluginPathProvider, IUserWarnings userWarnings)
        {
            this.pluginPathProvider = pluginPathProvider;
            this.userWarnings = userWarnings;
        }

        /// <summary>
        /// Order matters here, because Tessellate only ever uses the first entry.
        /// </summary>
        private readonly List<INurbsSurfaceDataTessellator> tessellatorList = new List<INurbsSurfaceDataTessellator>();

        /// <summary>
        /// Determines wether there are any tessellators registered.
        /// </summary>
        public bool HasRegisteredTessellators
        {
            get { return tessellatorList.Count > 0; }
        }

        /// <summary>
        /// Registers a tessellator which can be used for tessellating surface data to triangles.
        /// </summary>
        public void RegisterTessellator(INurbsSurfaceDataTessellator tessellator)
        {
            // Contains relies on Equals, so registering the same instance twice leaves a single
            // entry.
            if (!tessellatorList.Contains(tessellator))
            {
                tessellatorList.Add(tessellator);
            }
        }

        /// <summary>
        /// Main tessellation method; warnings reported by the tessellator
        /// are added to the user warnings.
        /// </summary>
        /// <param name="partName">Part name for the progress bar.</param>
        public MeshData Tessellate(
            IDictionary<SceneNodeId, IList<NurbsSurfaceData>> nodeIdToSurfaceDictionary,
            IMeshRefinementData tessellationSettings,
            string partName,
            IProgressState progressState)
        {
            // Tessellate ends here if it is called before OnBuiltUp has loaded any plug-ins, or if
            // none were found and none were registered by hand.
            if (tessellatorList.Count == 0)
            {
                throw new InvalidOperationException("Cannot tessellate: No tessellators are registered!");
            }

            // Each progress report creates a task on progressState with the given progress and
            // message and disposes it straight away, so no task stays open between reports.
            return tessellatorList.First().Tessellate(nodeIdToSurfaceDictionary, tessellationSettings, partName,
                                                      (progress, message) => progressState.CreateTask(progress, message).Dispose(),
                                                      (heading, message, level) =>
                                                      {
                                                          // The lock stops concurrent warning callbacks from
                                                          // running AddWarning at the same time. The level
                                                          // argument is not passed on, only heading and
                                                          // message.
                                                          lock (userWarnings)
                                                          {
                                                              userWarnings.AddWarning(heading, message);
                                                          }
                                                      });
        }

        #region IBuilderAware Members

        public virtual void OnBuiltUp(string id)
        {
            try
            {
                // An exception during discovery or creation ends the whole loop. Tessellators
                // registered before it stay in the list, later ones are not loaded, and the
                // exception is written to standard error.
                foreach (var token in PlugInStore.FindPlugIns(typeof(INurbsSurfaceDataTessellator), pluginPathProvider.PluginPath))
                {
                    RegisterTessellator(token.CreateInstance<INurbsSurfaceDataTessellator>());
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
        }

        public virtual void OnTearingDown()
        {
        }

        #endregion
    }
}
