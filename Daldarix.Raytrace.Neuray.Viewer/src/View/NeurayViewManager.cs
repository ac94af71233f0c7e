/*
 * Keeps one renderer scene in step with the project's current model set and scene. Initialize
 * declares the options, camera, environment, cutting planes, two content groups, a root group and
 * the scene in one transaction, and Shutdown tears them all down again. In between, instance
 * insert and delete events for the two built containers are queued in toInsert and toRemove and
 * applied later in one batched transaction by HandleGroupContents. A change of current model set
 * or scene rebuilds the matching group whole, which also drops that container's queued entries.
 * Project and user-setting changes are pushed as partial option updates, but only while
 * initialized.
 */
#region using
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using InstanceListChangedEventArgs = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.InstanceListChangedEventArgs;
using AttributeSet = Daldarix.Common.Interfaces.Raytrace.Data.AttributeSet;
using Group = Daldarix.Common.Interfaces.Raytrace.Data.Group;
using Options = Daldarix.Common.Interfaces.Raytrace.Data.Options;
using Scene = Daldarix.Common.Interfaces.Raytrace.Data.Scene;
#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.View
{
    public class NeurayViewManager : DispatcherObject, INeurayViewManager, ISceneSetupNamesSource, IBuilderAware
    {
        readonly IContext viewContext;
        readonly INeuraySceneContents neuraySceneContents;
        readonly ISlowFrameManager slowFrameManager;
        readonly IViewportTransactor viewportTransactor;
        readonly IDelayedBatchOperator delayedBatchOperator;
        readonly IUserSettings userSettings;
        readonly IProjectAssetAcquisitionManager projectAssetAcquisitionManager;
        readonly IDataProvider projectDataProvider;
        readonly ICudaInfo cudaInfo;
        readonly ICommandLine commandLine;
        /// <summary>
        /// Assigned in Initialize; until then the currents event is not hooked and no group exists.
        /// </summary>
        IAnimationCurrents projectCurrents;
        /// <summary>
        /// The project whose PropertyChanged is subscribed, kept so HookProject can unsubscribe it
        /// when the provider switches projects.
        /// </summary>
        IProjectDataModel currentProjectDataModel;
        /// <summary>
        /// The containers the two groups were last built from; events, queued entries and rebuilds
        /// are matched against these by reference.
        /// </summary>
        IModelSetDataModel currentModelSetBuilt;
        ISceneDataModel currentSceneBuilt;

        public ICameraMapper ViewportCamera { get; private set; }

        public ICameraMapper CurrentCameraMapper
        {
            get { return ViewportCamera; }
        }

        public IEnvironmentMapper ViewportEnvironment { get; private set; }

        public IEnvironmentMapper CurrentEnvironmentMapper
        {
            get { return ViewportEnvironment; }
        }

        public ICuttingPlanesMapper ViewportCuttingPlanes { get; private set; }
        /// <summary>
        /// Set at the end of Initialize and cleared by Shutdown; the property-change handlers do
        /// nothing while it is false, because the options element exists only in that window.
        /// </summary>
        bool isInitialized;

        public NeurayViewManager(INeuraySceneContents neuraySceneContents, IContext viewContext, IUniqueNamer uniqueNamer, 
            ISlowFrameManager slowFrameManager, IViewportTransactor viewportTransactor, 
            IDelayedBatchOperator delayedBatchOperator, IUserSettings userSettings, IDataProvider projectDataProvider, 
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager, ICudaInfo cudaInfo, ICommandLine commandLine)
        {
            this.delayedBatchOperator = delayedBatchOperator;
            this.projectAssetAcquisitionManager = projectAssetAcquisitionManager;
            this.cudaInfo = cudaInfo;
            this.commandLine = commandLine;
            this.projectDataProvider = projectDataProvider;
            this.slowFrameManager = slowFrameManager;
            this.viewportTransactor = viewportTransactor;
            this.viewContext = viewContext;
            this.neuraySceneContents = neuraySceneContents;
            this.userSettings = userSettings;

            // All element names come from one unique base, so for a base S the elements are
            // S_options, S_rootgroup, S_modelsetgroup, S_scenegroup and S_camera, and two managers
            // never collide.
            SceneName = uniqueNamer.MakeUnique("scene");
            OptionsName = SceneName + "_options";
            RootGroupName = SceneName + "_rootgroup";
            ModelSetGroupName = SceneName + "_modelsetgroup";
            SceneGroupName = SceneName + "_scenegroup";

            // These two subscriptions live as long as the object and are released in
            // OnTearingDown, not in Shutdown.
            userSettings.PropertyChanged += UserSettingsPropertyChanged;
            projectDataProvider.PropertyChanged+= ProjectDataProviderPropertyChanged;

            HookProject();
        }

        private void ProjectDataProviderPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a swap of the whole project matters here; its own option flags are tracked
            // through ProjectOnPropertyChanged.
            if (e.PropertyName == "Project")
            {
                HookProject();
            }
        }

        private void HookProject()
        {
            // Reference check, so a repeated call for the same project (null included) never
            // subscribes twice.
            if (currentProjectDataModel == projectDataProvider.Project)
            {
                return;
            }

            if (currentProjectDataModel != null)
            {
                currentProjectDataModel.PropertyChanged -= ProjectOnPropertyChanged;
            }

            currentProjectDataModel = projectDataProvider.Project;

            if (currentProjectDataModel != null)
            {
                currentProjectDataModel.PropertyChanged += ProjectOnPropertyChanged;
            }
        }

        public void OnBuiltUp(string id)
        {
            
        }

        /// <summary>
        /// Releases only the constructor and HookProject subscriptions; the element teardown
        /// belongs to Shutdown.
        /// </summary>
        public void OnTearingDown()
        {
            if (currentProjectDataModel != null)
            {
                currentProjectDataModel.PropertyChanged -= ProjectOnPropertyChanged;
            }
            currentProjectDataModel = null;
            userSettings.PropertyChanged -= UserSettingsPropertyChanged;
            projectDataProvider.PropertyChanged -= ProjectDataProviderPropertyChanged;
        }

        public string SceneName { get; private set; }
        public string OptionsName { get; private set; }
        public string RootGroupName { get; private set; }
        public string ModelSetGroupName { get; private set; }
        public string SceneGroupName { get; private set; }

        public string EnvironmentName
        {
            // Valid only after Initialize, since ViewportEnvironment is null before it.
            get { return ViewportEnvironment.ActiveEnvironmentShader; }
        }

        public void Initialize(IAnimationCurrents currents)
        {
            // When a dispatcher is attached, VerifyAccess throws if the caller is on another
            // thread.
            if(Dispatcher != null)
            {
                VerifyAccess();
            }
            projectCurrents = currents;
            projectCurrents.CurrentsChanged += ProjectCurrentsCurrentsChanged;

            // Requires a non-null current project; assets are acquired before any element is
            // declared.
            projectAssetAcquisitionManager.AcquireRelevantAssets(projectDataProvider.Project.Inventory, false, null, new DummyProgressState());
            // Every declaration below goes into this single transaction, and the scene is declared
            // last, after the options, camera instance and root group it names.
            using (var trans = viewportTransactor.PushTransaction())
            {
                WriteOptions(trans);
                ViewportCamera = viewContext.Get<ICameraMapper>();
                ViewportCamera.MapCurrentCamera(SceneName + "_camera", projectCurrents, trans, false);
                ViewportCamera.StartMapping();

                ViewportEnvironment = viewContext.Get<IEnvironmentMapper>();
                // The environment is bound to the same camera name as the camera mapper above.
                ViewportEnvironment.MapCurrentBackground(SceneName + "_camera", OptionsName, projectCurrents, trans);
                ViewportEnvironment.StartMapping();

                ViewportCuttingPlanes = viewContext.Get<ICuttingPlanesMapper>();
                ViewportCuttingPlanes.MapCurrentModelSet(OptionsName, projectCurrents, trans);
                ViewportCuttingPlanes.StartMapping();

                var worldGroup = BuildWorldGroup(projectCurrents.CurrentModelSet);
                trans.DeclareGroup(ModelSetGroupName, worldGroup);

                var sceneGroup = BuildWorldGroup(projectCurrents.CurrentScene);
                trans.DeclareGroup(SceneGroupName, sceneGroup);

                // Recorded so later events and currents changes can tell whether they concern what
                // is actually built.
                currentModelSetBuilt = projectCurrents.CurrentModelSet;
                currentSceneBuilt = projectCurrents.CurrentScene;

                // Subscribed only after both groups are built from current contents, so nothing
                // earlier needs queueing.
                neuraySceneContents.ObjectInserted += NeuraySceneContentsObjectInserted;
                neuraySceneContents.ObjectDeleted += NeuraySceneContentsObjectDeleted;

                // The root group ties the content groups and the camera instance together under
                // one name for the scene.
                var rootGroup = new Group();
                rootGroup.Attached.Add(ModelSetGroupName);
                rootGroup.Attached.Add(SceneGroupName);
                rootGroup.Attached.Add(ViewportCamera.CameraInstance);
                trans.DeclareGroup(RootGroupName, rootGroup);

                var scene = new Scene() { CameraInstance = ViewportCamera.CameraInstance, Options = OptionsName, RootGroup = RootGroupName };
                trans.DeclareScene(SceneName, scene);

                isInitialized = true;
            }
        }

        public int GetSampleCount()
        {
            // For example, with Fast selected this returns FastRenderingSampleCount; any selection
            // other than Accurate or Fast yields 0.
            switch(userSettings.RendererSelection)
            {
                case RenderingMethodEnum.Accurate:
                    return userSettings.AccurateRenderingSampleCount;
                case RenderingMethodEnum.Fast:
                    return userSettings.FastRenderingSampleCount;
                default:
                    return 0;
            }
        }

        private void ProjectCurrentsCurrentsChanged(object sender, EventArgs e)
        {
            // Each container is compared by reference and rebuilt in its own transaction only when
            // it really changed; queued entries for the old container stay and are later skipped
            // by HandleGroupContents.
            if (projectCurrents.CurrentModelSet != currentModelSetBuilt)
            {
                using (var trans = viewportTransactor.PushTransaction())
                {
                    var worldGroup = BuildWorldGroup(projectCurrents.CurrentModelSet);
                    trans.ModifyGroup(ModelSetGroupName, worldGroup);
                }
                currentModelSetBuilt = projectCurrents.CurrentModelSet;
            }

            if (projectCurrents.CurrentScene != currentSceneBuilt)
            {
                using (var trans = viewportTransactor.PushTransaction())
                {
                    var sceneGroup = BuildWorldGroup(projectCurrents.CurrentScene);
                    trans.ModifyGroup(SceneGroupName, sceneGroup);
                }
                currentSceneBuilt = projectCurrents.CurrentScene;
            }
        }

        public void Shutdown()
        {
            // A second call, or one before Initialize, does nothing.
            if (!isInitialized)
            {
                return;
            }

            isInitialized = false;

            // Unhooked first so no new entries are queued while the elements are being torn down.
            projectCurrents.CurrentsChanged -= ProjectCurrentsCurrentsChanged;
            neuraySceneContents.ObjectInserted -= NeuraySceneContentsObjectInserted;
            neuraySceneContents.ObjectDeleted -= NeuraySceneContentsObjectDeleted;

            // Mappers are stopped and destroyed, groups emptied and the scene's root group
            // cleared, and only then are the names deleted, all in one transaction.
            using (var trans = viewportTransactor.PushTransaction())
            {
                ViewportCuttingPlanes.CeaseMapping();
                ViewportCuttingPlanes.Destroy(trans);

                ViewportEnvironment.CeaseMapping();
                ViewportEnvironment.Destroy(trans);

                ViewportCamera.CeaseMapping();
                ViewportCamera.Destroy(trans);

                // One empty group instance serves all three modifications.
                var emptyGroup = new Group();
                trans.ModifyGroup(RootGroupName, emptyGroup);
                trans.ModifyGroup(ModelSetGroupName, emptyGroup);
                trans.ModifyGroup(SceneGroupName, emptyGroup);

                var emptyScene = new Scene();
                emptyScene.RootGroup = null;
                trans.ModifyScene(SceneName, emptyScene);

                trans.Delete(RootGroupName);
                trans.Delete(ModelSetGroupName);
                trans.Delete(SceneGroupName);
                trans.Delete(OptionsName);
                trans.Delete(SceneName);
            }
        }

        /// <summary>
        /// Filled by the two event handlers, drained by HandleGroupContents and pruned per
        /// container by BuildWorldGroup.
        /// </summary>
        readonly List<InstanceEntry> toInsert = new List<InstanceEntry>();
        readonly List<InstanceEntry> toRemove = new List<InstanceEntry>();
        /// <summary>
        /// One queued change; Instance or Decal may be null, and an entry with only a decal still
        /// triggers the decal update.
        /// </summary>
        class InstanceEntry
        {
            public string Instance;
            public string Decal;
            public IBaseDataModel Container;
        }

        void NeuraySceneContentsObjectDeleted(object sender, InstanceListChangedEventArgs e)
        {
            if(Dispatcher != null)
            {
                VerifyAccess();
            }

            // Events for any other container are ignored entirely.
            if (e.Container == currentModelSetBuilt || e.Container == currentSceneBuilt)
            {
                // Each qualifying event warns the slow-frame manager before the change is applied.
                slowFrameManager.NextFrameWillBeParticularlySlow();
                toRemove.Add(new InstanceEntry() { Instance = e.Instance, Decal = e.Decal, Container = e.Container });
                // The key includes SceneName, so each manager's group work is scheduled under its
                // own name.
                delayedBatchOperator.Invoke("Group Management " + SceneName, HandleGroupContents);
            }
        }

        void NeuraySceneContentsObjectInserted(object sender, InstanceListChangedEventArgs e)
        {
            if (Dispatcher != null)
            {
                VerifyAccess();
            }

            if (e.Container == currentModelSetBuilt || e.Container == currentSceneBuilt)
            {
                slowFrameManager.NextFrameWillBeParticularlySlow();
                toInsert.Add(new InstanceEntry() { Instance = e.Instance, Decal = e.Decal, Container = e.Container });
                delayedBatchOperator.Invoke("Group Management " + SceneName, HandleGroupContents);
            }
        }

        private void HandleGroupContents()
        {
            // All queued inserts and removes are applied in one transaction.
            using (var trans = viewportTransactor.PushTransaction())
            {
                bool updateDecals = false;
                // Inserts are applied before removes, so an instance both inserted and deleted
                // within one batch ends up absent from the group.
                foreach (var entry in toInsert)
                {
                    if (entry.Instance != null)
                    {
                        if (entry.Container == currentModelSetBuilt)
                        {
                            trans.GroupInstanceInsert(ModelSetGroupName, entry.Instance);
                        }
                        else if(entry.Container == currentSceneBuilt)
                        {
                            trans.GroupInstanceInsert(SceneGroupName, entry.Instance);
                        }
                    }
                    // Only model-set decals are tracked; decal changes for the scene container
                    // never trigger an update.
                    if (entry.Decal != null && entry.Container == currentModelSetBuilt)
                    {
                        updateDecals = true;
                    }
                }

                foreach (var entry in toRemove)
                {
                    if (entry.Instance != null)
                    {
                        if (entry.Container == currentModelSetBuilt)
                        {
                            trans.GroupInstanceDelete(ModelSetGroupName, entry.Instance);
                        }
                        else if (entry.Container == currentSceneBuilt)
                        {
                            trans.GroupInstanceDelete(SceneGroupName, entry.Instance);
                        }
                    }
                    if (entry.Decal != null && entry.Container == currentModelSetBuilt)
                    {
                        updateDecals = true;
                    }
                }

                // Both queues are cleared after both loops, whether or not an entry matched.
                toInsert.Clear();
                toRemove.Clear();

                if(updateDecals)
                {
                    var attributes = new AttributeSet();
                    // The decal list is rewritten in full from current contents rather than
                    // patched entry by entry.
                    attributes.AssignAttribute<string[]>("decals", neuraySceneContents.GetDecalsOf(currentModelSetBuilt).ToArray());
                    trans.ModifyAttributes(ModelSetGroupName, attributes);
                }
            }
        }

        /// <summary>
        /// Builds a group from the container's current instances and decals, with every visibility
        /// and lighting flag switched on. It clears the pending entries of that container, because
        /// the fresh snapshot already reflects those changes.
        /// </summary>
        private Group BuildWorldGroup(IBaseDataModel container)
        {
            var worldGroup = new Group();
            // The group's attached names come from the container's current instance list.
            worldGroup.Attached.AddRange(neuraySceneContents.GetInstancesOf(container));
            // The decals attribute is set only when the container has at least one decal.
            if(neuraySceneContents.GetDecalsOf(container).Any())
            {
                worldGroup.AssignAttribute<string[]>("decals", neuraySceneContents.GetDecalsOf(container).ToArray());
            }

            toInsert.RemoveAll(entry => entry.Container == container);
            toRemove.RemoveAll(entry => entry.Container == container);
            worldGroup.AssignAttribute<bool>("visible", true);
            worldGroup.AssignAttribute<bool>("transparency_cast", true);
            worldGroup.AssignAttribute<bool>("transparency_recv", true);
            worldGroup.AssignAttribute<bool>("reflection_cast", true);
            worldGroup.AssignAttribute<bool>("reflection_recv", true);
            worldGroup.AssignAttribute<bool>("refraction_cast", true);
            worldGroup.AssignAttribute<bool>("refraction_recv", true);
            worldGroup.AssignAttribute<bool>("shadow_cast", true);
            worldGroup.AssignAttribute<bool>("shadow_recv", true);
            worldGroup.AssignAttribute<bool>("finalgather", true);
            worldGroup.AssignAttribute<bool>("finalgather_cast", true);
            worldGroup.AssignAttribute<bool>("finalgather_recv", true);
            worldGroup.AssignAttribute<bool>("caustic", true);
            worldGroup.AssignAttribute<bool>("caustic_cast", true);
            worldGroup.AssignAttribute<bool>("caustic_recv", true);
            worldGroup.AssignAttribute<bool>("globillum", true);
            worldGroup.AssignAttribute<bool>("globillum_cast", true);
            worldGroup.AssignAttribute<bool>("globillum_recv", true);
            worldGroup.AssignAttribute<bool>("face_front", true);
            worldGroup.AssignAttribute<bool>("face_back", true);
            worldGroup.AssignAttribute<bool>("pickable", true);
            return worldGroup;
        }

        void WriteOptions(ITransactionApi trans)
        {
            // Declared once in Initialize; the project flags are read here and later kept current
            // by ProjectOnPropertyChanged, while the sample count is read only at this point.
            var options = new Options();
            options.AssignAttribute<bool>("environment_lighting_blur", false);
            options.AssignAttribute<int>("progressive_samples_per_motion_sample", 2);
            options.AssignAttribute<bool>("progressive_rendering_quality_enabled", false);
            options.AssignAttribute<int>("iray_num_background_progression_steps", 0);
            options.AssignAttribute<bool>("irt_automatic_sample_count", false);
            options.AssignAttribute("filter", 2);
            options.AssignAttribute("radius", 1.5f);
            options.AssignAttribute("progressive_rendering_max_samples", GetSampleCount());
            options.AssignAttribute<bool>("iray_caustic_sampler", projectDataProvider.Project.EnableCausticSampling);
            options.AssignAttribute<bool>("iray_architectural_sampler", projectDataProvider.Project.EnableArchitecturalSampling);
            options.AssignAttribute<bool>("matte_area_lights_visible", true);
            options.AssignAttribute<bool>("refract_backplate", projectDataProvider.Project.EnableRefractBackplate);
            options.AssignAttribute<bool>("force_builtin_bump_linear_gamma", true);
            
            // With instancing off the attribute is simply not set.
            if (userSettings.InstancingEnabled)
            {
                options.AssignAttribute<string>("iray_instancing", "on");
            }

            trans.DeclareOptions(OptionsName, options);
        }

        /// <summary>
        /// Sends an Options holding only this one attribute, in its own transaction.
        /// </summary>
        void ModifyOption<T>(string name, T value)
        {
            var options = new Options();
            options.AssignAttribute<T>(name, value);
            using(var trans = viewportTransactor.PushTransaction())
            {
                trans.ModifyOptions(OptionsName, options);
            }
        }

        /// <summary>
        /// Groups several attributes into one Options and one transaction, so related values change
        /// together.
        /// </summary>
        void ModifyOptions(IEnumerable<KeyValuePair<string, object>> enumerable)
        {
            var options = new Options();
            foreach (var pair in enumerable)
            {
                options.AssignAttribute<object>(pair.Key, pair.Value);
            }
            using (var trans = viewportTransactor.PushTransaction())
            {
                trans.ModifyOptions(OptionsName, options);
            }
        }

        private void ProjectOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Before Initialize and after Shutdown the options element does not exist, so changes
            // are dropped.
            if (!isInitialized)
            {
                return;
            }
            // Senders that are not project data models are ignored.
            var project = sender as IProjectDataModel;
            if (project != null)
            {
                switch (e.PropertyName)
                {
                    case "EnableCausticSampling":
                        ModifyOption("iray_caustic_sampler", project.EnableCausticSampling);
                        break;

                    case "EnableArchitecturalSampling":
                        ModifyOption("iray_architectural_sampler", project.EnableArchitecturalSampling);
                        break;

                    case "EnableRefractBackplate":
                        ModifyOption("refract_backplate", project.EnableRefractBackplate);
                        break;
                }
            }
        }

        private void UserSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!isInitialized)
            {
                return;
            }

            // Any of the three degrain properties triggers one combined update of radius and blur
            // difference.
            switch (e.PropertyName)
            {
                case "EnableProgressiveRenderingFiltering":
                    ModifyOption("progressive_rendering_filtering", userSettings.EnableProgressiveRenderingFiltering);
                    break;

                case "ProgressiveRenderingFrames":
                    ModifyOption("iray_black_pixel_filtering_max_frame", userSettings.ProgressiveRenderingFrames);
                    break;

                case "DegrainFilteringMode":
                case "DegrainRadius":
                case "DegrainBlurDifference":
                    ModifyOptions(new Dictionary<string, object>
                    {
                        {"iray_degrain_filtering_radius", userSettings.DegrainRadius},
                        {
                            "iray_degrain_filtering_blur_difference", 
                            userSettings.DegrainBlurDifference
                        }
                    });
                    break;
            }
        }
    }
}
