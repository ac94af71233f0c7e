/*
 * Keeps one positionable model's transform in the renderer up to date. Initialize builds
 * TransformMapData and places its instance in the parent updater's transform group, or in the
 * instance container when no parent is found; StartMapping then watches the model's position. Each
 * change queues DoUpdateLocation through the delayed batch operator, and that call pushes its own
 * transaction, recomputes the transform and re-resolves the parent. CeaseMapping stops the
 * watching and Destroy removes the renderer objects, after which queued updates do nothing.
 */
using System;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
   public class TransformMapUpdater : ANodeMapUpdater, ITransformMapUpdater
   {
      public TransformMapUpdater(
            ITransactor transactor,
            IUniqueNamer uniqueNamer,
            IContext context,
            IDelayedBatchOperator delayedBatchOperator,
            IDocumentMapUpdater documentMapUpdater,
            ISceneContents sceneContents
         )
         : base(transactor, uniqueNamer)
      {
         this.context = context;
         this.sceneContents = sceneContents;
         this.documentMapUpdater = documentMapUpdater;
         this.delayedBatchOperator = delayedBatchOperator;
      }

      #region ANodeMapper Members
      public IPositionableDataModel DataModel { get; private set; }
      public IBaseDataModel InstanceContainer { get; private set; }

      public string TransformGroupName
      {
         get
         {
            // Throws NullReferenceException before Initialize has created the data, when
            // Initialize was given a null model, or after Destroy.
            return mapData.GroupName;
         }
      }

      public void Initialize(IPositionableDataModel posDataModel, IBaseDataModel instanceContainer, ITransactionApi trans)
      {
         this.DataModel = posDataModel;
         this.InstanceContainer = instanceContainer;

         // With a null model nothing is created, and StartMapping and the location updates stay
         // inactive.
         if (DataModel == null)
         {
            return;
         }

         mapData = context.Get<TransformMapData>();
         mapData.CreateData(DataModel, trans);

         // determine initial join group
         parentTransformMapUpdater = FindParentTransformUpdater(trans);
         if (parentTransformMapUpdater != null)
         {
            // A child goes into its parent's group; a model with no parent updater goes into the
            // container.
            mapData.JoinGroup(parentTransformMapUpdater.TransformGroupName, trans);
         }
         else
         {
            mapData.JoinInstanceContainer(instanceContainer, trans);
         }
      }

      private ITransformMapUpdater FindParentTransformUpdater(ITransactionApi trans)
      {
         // Looks one level up: the model's Parent, or, for a part instance with no parent, the
         // model it belongs to; with neither, the updater is treated as top level.
         var parentDataModel = DataModel.Parent;
         if (parentDataModel == null && DataModel is IPartInstanceDataModel)
         {
            parentDataModel = (DataModel as IPartInstanceDataModel).Model;
         }

         if (parentDataModel == null)
         {
            return null;
         }

         var result = documentMapUpdater.FindTransformMapUpdater(parentDataModel);

         // an occurance may be resolved before the original model.  in that event we need to initialize this map updater
         if (result == null)
         {
            // The parent updater is created with this updater's instance container and started at
            // once, so it watches the parent's position too.
            result = documentMapUpdater.CreateTransformMapUpdater(parentDataModel, InstanceContainer, trans);
            if (result != null)
            {
               result.StartMapping();
            }
         }

         return result;
      }

      public override void StartMapping()
      {
         if (positionWatcher != null || DataModel == null)
         {
            return;
         }

         // The cast throws InvalidCastException if the model is not world-positionable.
         positionWatcher = new PositionWatcher((IWorldPositionableDataModel)DataModel); //-V3091
         positionWatcher.PositionChanged += positionWatcher_PositionChanged;

      }

      private void positionWatcher_PositionChanged(object sender, EventArgs e)
      {
         if (mapData != null)
         {
            // The key is built from the model's string form plus a fixed suffix, so every change
            // of one model is submitted under the same key.
            delayedBatchOperator.Invoke(DataModel + "_updatetransformlocation", DoUpdateLocation);
         }
      }

      private void DoUpdateLocation()
      {
         if (mapData != null)
         {
            // Disposing the pushed transaction at the end of the block pops it.
            using (var trans = PushTransaction())
            {
               mapData.UpdateLocation(trans);

               // determine updated join group
               parentTransformMapUpdater = FindParentTransformUpdater(trans);
               if (parentTransformMapUpdater != null)
               {
                  mapData.JoinGroup(
                        parentTransformMapUpdater.TransformGroupName,
                        trans);
               }
               else
               {
                  mapData.JoinInstanceContainer(InstanceContainer, trans);
               }
            }
         }
      }

      public override void CeaseMapping()
      {
         if (positionWatcher != null)
         {
            // The handler is detached before disposal and the field is nulled, so StartMapping can
            // create a fresh watcher later.
            positionWatcher.PositionChanged -= positionWatcher_PositionChanged;
            positionWatcher.Dispose();
            positionWatcher = null;
         }
      }

      public override void Destroy(ITransactionApi trans)
      {
         if (mapData != null)
         {
            mapData.Destroy(trans);
         }

         // Cleared so that change events and queued DoUpdateLocation calls that arrive after
         // Destroy find no data and return.
         mapData = null;

      }
      #endregion ANodeMapper Members

      PositionWatcher positionWatcher;


      TransformMapData mapData;
      readonly IContext context;


      IDelayedBatchOperator delayedBatchOperator;
      ISceneContents sceneContents;
      IDocumentMapUpdater documentMapUpdater;
      /// <summary>
      /// Holds the parent updater from the latest lookup, which is repeated on every location
      /// update.
      /// </summary>
      ITransformMapUpdater parentTransformMapUpdater;

      #region IDisposable implementation

      bool _disposedValue = false;

      // This code added to correctly implement the disposable pattern.
      protected virtual void Dispose(bool disposing)
      {
         if (!_disposedValue)
         {
            // Only the watcher is released here; the renderer objects need a transaction and are
            // removed by Destroy.
            if (disposing)
            {
               positionWatcher?.Dispose();
            }

            _disposedValue = true;
         }
      }

      public void Dispose()
      {
         // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      #endregion IDisposable implementation

   }
}
