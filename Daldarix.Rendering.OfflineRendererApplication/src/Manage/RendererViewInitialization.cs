using System.Linq;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    /// <summary>
    /// Builds the scene the offline renderer renders: the current model set and scene written through the
    /// document manager, then the options, the current camera, its environment and cutting planes, the root
    /// group and the scene, under the names the frame renderer and the executors read.
    /// </summary>
    public class RendererViewInitialization : ISceneSetupNamesSource
    {
        private const string RootGroupName = "offline_scene_rootgroup";

        private readonly IHierarchicalContext viewContext;
        private readonly ITransactor transactor;
        private readonly IRendererDocumentManager documentManager;
        private readonly ISceneContents sceneContents;
        private readonly IAnimationCurrents currents;
        private readonly DocumentToRenderBuilder documentToRenderBuilder;
        private readonly IMaterialFileOperator materialFileOperator;

        public RendererViewInitialization(IHierarchicalContext viewContext, ITransactor transactor, IRendererDocumentManager documentManager,
            ISceneContents sceneContents, IAnimationCurrents currents, DocumentToRenderBuilder documentToRenderBuilder, IMaterialFileOperator materialFileOperator)
        {
            this.viewContext = viewContext;
            this.transactor = transactor;
            this.documentManager = documentManager;
            this.sceneContents = sceneContents;
            this.currents = currents;
            this.documentToRenderBuilder = documentToRenderBuilder;
            this.materialFileOperator = materialFileOperator;
        }

        public string SceneName => "offline_scene";

        public string OptionsName => "offline_scene_options";

        public IEnvironmentMapper CurrentEnvironmentMapper { get; private set; }

        public ICameraMapper CurrentCameraMapper { get; private set; }

        public ICuttingPlanesMapper CurrentCuttingPlanesMapper { get; private set; }

        /// <summary>
        /// The camera is mapped before the environment, which is bound to the camera's name; the root group
        /// holds the instances of the current model set and scene and the camera instance.
        /// </summary>
        public void InitializeView()
        {
            documentManager.Initialize(currents);
            using (var transaction = transactor.PushTransaction())
            {
                transaction.DeclareOptions(OptionsName, new Options());

                CurrentCameraMapper = viewContext.Get<ICameraMapper>();
                CurrentCameraMapper.MapCurrentCamera(SceneName + "_camera", currents, transaction, true);
                CurrentCameraMapper.StartMapping();

                CurrentEnvironmentMapper = viewContext.Get<IEnvironmentMapper>();
                CurrentEnvironmentMapper.MapCurrentBackground(SceneName + "_camera", OptionsName, currents, transaction);
                CurrentEnvironmentMapper.StartMapping();

                CurrentCuttingPlanesMapper = viewContext.Get<ICuttingPlanesMapper>();
                CurrentCuttingPlanesMapper.MapCurrentModelSet(OptionsName, currents, transaction);
                CurrentCuttingPlanesMapper.StartMapping();

                transaction.DeclareGroup(RootGroupName, BuildRootGroup());
                transaction.DeclareScene(SceneName, new Scene { CameraInstance = CurrentCameraMapper.CameraInstance, Options = OptionsName, RootGroup = RootGroupName });
            }

            // The document manager, subscribed first, has written a model set or scene that became current.
            currents.CurrentsChanged += Currents_CurrentsChanged;
        }

        private Group BuildRootGroup()
        {
            var rootGroup = new Group();
            rootGroup.Attached.AddRange(sceneContents.GetInstancesOf(currents.CurrentModelSet).Concat(sceneContents.GetInstancesOf(currents.CurrentScene)));
            rootGroup.Attached.Add(CurrentCameraMapper.CameraInstance);
            return rootGroup;
        }

        private void Currents_CurrentsChanged(object sender, CurrentsChangedEventArgs e)
        {
            using (var transaction = transactor.PushTransaction())
            {
                transaction.ModifyGroup(RootGroupName, BuildRootGroup());
            }
        }

        /// <summary>
        /// Imports the material file and puts it on the parts of the models of the current model set named
        /// <paramref name="target"/> (all models when empty).
        /// </summary>
        public void SetMaterialOverride(string materialPath, string target)
        {
            var material = materialFileOperator.ImportMaterial(materialPath, currents.CurrentAnimationSet);
            documentToRenderBuilder.SetMaterialOverride(currents.CurrentModelSet, material, target);
        }
    }
}
