/*
 * Holds the renderer objects for one positionable model: a transform group, and an instance
 * attached to that group whose transform MotionBlurDerivator derives from the model. The instance
 * itself sits either in a parent's transform group or in the scene contents of an instance
 * container, never both at once, and JoinGroup and JoinInstanceContainer switch between the two.
 * CreateData must run first, since it sets the model and the names that the other methods use.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
   public class TransformMapData : ANodeMapData
   {
      public TransformMapData(ITransactor transactor, IUniqueNamer uniqueNamer, MotionBlurDerivator motionBlurDerivator, ISceneContents sceneContents)
         : base(transactor, uniqueNamer)
      {
         this.motionBlurDerivator = motionBlurDerivator;
         this.sceneContents = sceneContents;
      }

      public void CreateData(IPositionableDataModel posData, ITransactionApi trans)
      {
         DataModel = posData;
         // Names get a counter suffix; a model named Door might become Door_transform_instance_4
         // and Door_transform_group_5 when the namer's counter stands at 4.
         InstanceName = this.UniqueNamer.MakeUnique(posData.Name + "_transform_instance");
         GroupName = this.UniqueNamer.MakeUnique(posData.Name + "_transform_group");

         var group = new Common.Interfaces.Raytrace.Data.Group();
         trans.DeclareGroup(GroupName, group);

         // The instance attaches this model's own group; child updaters insert their instances
         // into that group by calling JoinGroup with TransformGroupName.
         var instance = new Instance { Attached = GroupName };
         trans.DeclareInstance(InstanceName, instance);

         var instanceTransform = BuildTransform();
         trans.SetInstanceTransform(InstanceName, instanceTransform);
      }

      InstanceTransform BuildTransform()
      {
         // The model and the renderer API's Details are passed on each call, so the transform is
         // recomputed every time rather than stored.
         return motionBlurDerivator.DeriveTransform(DataModel, Transactor.Api.Details);
      }

      public void UpdateLocation(ITransactionApi trans)
      {
         InstanceTransform instanceTransform = BuildTransform();
         trans.SetInstanceTransform(InstanceName, instanceTransform);
      }

      /// <summary>
      /// Leaves the current membership first, whichever kind it is, then records the group and
      /// clears the container so that only the new membership is joined.
      /// </summary>
      public void JoinGroup(string transformGroupName, ITransactionApi trans)
      {
         if (currentlyJoinedGroup == transformGroupName)
         {
            return; // ignore if already we are in the target group
         }

         DoUnJoinGroup(trans);

         currentlyJoinedGroup = transformGroupName;
         currentlyJoinedInstanceContainer = null;

         DoJoinGroup(trans);
      }

      public void JoinInstanceContainer(IBaseDataModel instanceContainer, ITransactionApi trans)
      {
         // Compared by reference, so passing the container that is already joined does nothing.
         if (currentlyJoinedInstanceContainer == instanceContainer)
         {
            return;
         }

         DoUnJoinGroup(trans);

         currentlyJoinedInstanceContainer = instanceContainer;
         currentlyJoinedGroup = null;

         DoJoinGroup(trans);
      }

      private void DoUnJoinGroup(ITransactionApi trans)
      {
         if (currentlyJoinedGroup != null)
         {
            trans.GroupInstanceDelete(currentlyJoinedGroup, InstanceName);
         }

         if (currentlyJoinedInstanceContainer != null)
         {
            sceneContents.RemoveInstance(currentlyJoinedInstanceContainer, InstanceName);
         }
      }

      private void DoJoinGroup(ITransactionApi trans)
      {
         if (currentlyJoinedGroup != null)
         {
            trans.GroupInstanceInsert(currentlyJoinedGroup, InstanceName);
         }

         if (currentlyJoinedInstanceContainer != null)
         {
            sceneContents.InsertInstance(currentlyJoinedInstanceContainer, InstanceName);
         }
      }

      public override void Destroy(ITransactionApi trans)
      {
         if (currentlyJoinedGroup != null)
         {
            trans.GroupInstanceDelete(currentlyJoinedGroup, InstanceName);
         }
         currentlyJoinedGroup = null;

         if (currentlyJoinedInstanceContainer != null)
         {
            sceneContents.RemoveInstance(currentlyJoinedInstanceContainer, InstanceName);
         }
         currentlyJoinedInstanceContainer = null;

         // The instance is rewritten with a blank Instance, dropping its Attached group, before
         // the group and the instance are deleted; the names are then nulled.
         var instance = new Instance();
         trans.ModifyInstance(InstanceName, instance);
         trans.Delete(GroupName);
         trans.Delete(InstanceName);

         GroupName = null;
         InstanceName = null;
      }

      public string InstanceName { get; set; }
      public string GroupName { get; set; }

      IPositionableDataModel DataModel;
      private readonly MotionBlurDerivator motionBlurDerivator;
      private readonly ISceneContents sceneContents;

      /// <summary>
      /// At most one of these two is non-null at a time; both are null before the first join and
      /// after Destroy.
      /// </summary>
      string currentlyJoinedGroup;
      IBaseDataModel currentlyJoinedInstanceContainer;
   }
}
