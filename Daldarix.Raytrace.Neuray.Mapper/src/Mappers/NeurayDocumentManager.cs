using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// Maps the open document into the renderer: every model set and scene of the worlds of its animated project
    /// (the copy of the document that the mappers follow) is written through the document builder, so each
    /// instance container holds its instances in the scene contents and a view composes the containers it
    /// shows. The updaters started follow their own data models.
    /// </summary>
    public class NeurayDocumentManager : INeurayDocumentManager
    {
        private readonly ITransactor transactor;
        private readonly DocumentToNeurayBuilder builder;
        private readonly IDocumentMapUpdater documentMapUpdater;
        private readonly IDocumentMapper documentMapper;
        private readonly IAnimationDataProvider dataProvider;

        public NeurayDocumentManager(ITransactor transactor, DocumentToNeurayBuilder builder, IDocumentMapUpdater documentMapUpdater,
            IDocumentMapper documentMapper, IAnimationDataProvider dataProvider)
        {
            this.transactor = transactor;
            this.builder = builder;
            this.documentMapUpdater = documentMapUpdater;
            this.documentMapper = documentMapper;
            this.dataProvider = dataProvider;
        }

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            using (var transaction = transactor.PushTransaction())
            {
                foreach (var world in dataProvider.Project.Worlds)
                {
                    foreach (var modelSet in world.ModelSets)
                    {
                        builder.WriteModelSet(modelSet, transaction);
                    }

                    foreach (var scene in world.Scenes)
                    {
                        builder.WriteScene(scene, transaction);
                    }
                }
            }

            IsInitialized = true;
        }

        public void Shutdown(bool destroyUpdaters = false)
        {
            if (!IsInitialized)
            {
                return;
            }

            IsInitialized = false;
            documentMapUpdater.StopAllUpdaters();
            if (destroyUpdaters)
            {
                using (var transaction = transactor.PushTransaction())
                {
                    documentMapUpdater.DestroyAll(transaction);
                    documentMapper.DestroyAll(transaction);
                }
            }
        }
    }
}
