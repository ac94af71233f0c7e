/*
 * Keeps one renderer group and one instance attached to it for a positionable model; the instance
 * carries the model's transform, and other transform instances can join the group. CreateData must
 * run first: it picks unique names, declares the group and then the instance, and sets the
 * transform the motion blur derivator builds. Afterwards the instance sits in at most one place,
 * either a parent group or an instance container held by the scene contents. Destroy undoes that
 * membership, empties and deletes both objects and clears the names.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using LANLETRA.ProRender.Visualize.Api;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class TransformMapData : ANodeMapData
    {
        private IPositionableDataModel DataModel;
        public string InstanceName { get; set; }
        public string GroupName { get; set; }
        private MotionBlurDerivator motionBlurDerivator;
        private INeuraySceneContents sceneContents;
        private string currentlyJoinedGroup;
        private IBaseDataModel currentlyJoinedInstanceContainer;

        public TransformMapData(ITransactor transactor, IUniqueNamer uniqueNamer, MotionBlurDerivator motionBlurDerivator, INeuraySceneContents sceneContents)
            : base(transactor, uniqueNamer)
        {
            this.motionBlurDerivator = motionBlurDerivator;
            this.sceneContents = sceneContents;
        }

        public void CreateData(IPositionableDataModel posData, ITransactionApi trans)
        {
            DataModel = posData;

            // With a fresh UniqueNamer and a model named Box, the instance becomes
            // Box_transform_instance_1 and the group Box_transform_group_2, because each call
            // takes the next counter value.
            InstanceName = UniqueNamer.MakeUnique(posData.Name + "_transform_instance");
            GroupName = UniqueNamer.MakeUnique(posData.Name + "_transform_group");

            var attachedGroup = new Group();
            trans.DeclareGroup(GroupName, attachedGroup);

            // The instance refers to the group by name, which is why the group is declared first.
            var attachedInstance = new Instance { Attached = GroupName };
            trans.DeclareInstance(InstanceName, attachedInstance);

            var attachedTransform = BuildTransform();

            trans.SetInstanceTransform(InstanceName, attachedTransform);
        }

        private InstanceTransform BuildTransform()
        {
            // Passes the derivator a flag saying whether the transactor's api is an RprVizApi; the
            // transform is rebuilt from the model on every call, and nothing is cached.
            var isRpr = Transactor.Api is RprVizApi;
            return motionBlurDerivator.DeriveTransform(DataModel, isRpr);
        }

        public void UpdateLocation(ITransactionApi trans)
        {
            var attachedTransform = BuildTransform();
            trans.SetInstanceTransform(InstanceName, attachedTransform);
        }
        public void JoinGroup(string transformGroupName, ITransactionApi trans)
        {
            // Names compare by value, so rejoining the current group sends no delete and insert.
            if (currentlyJoinedGroup == transformGroupName)
                return;
            DoUnJoinGroup(trans);
            currentlyJoinedGroup = transformGroupName;
            currentlyJoinedInstanceContainer = null;
            DoJoinGroup(trans);
        }

        public void JoinInstanceContainer(IBaseDataModel instanceContainer, ITransactionApi trans)
        {
            // Containers compare by reference; switching from a group to a container clears the
            // group, so only one membership is kept.
            if (currentlyJoinedInstanceContainer == instanceContainer)
                return;
            DoUnJoinGroup(trans);
            currentlyJoinedInstanceContainer = instanceContainer;
            currentlyJoinedGroup = null;
            DoJoinGroup(trans);
        }

        private void DoUnJoinGroup(ITransactionApi trans)
        {
            if (currentlyJoinedGroup != null)
                trans.GroupInstanceDelete(currentlyJoinedGroup, InstanceName);
            if (currentlyJoinedInstanceContainer != null)
                sceneContents.RemoveInstance(currentlyJoinedInstanceContainer, InstanceName);
        }
        private void DoJoinGroup(ITransactionApi trans)
        {
            if (currentlyJoinedGroup != null)
                trans.GroupInstanceInsert(currentlyJoinedGroup, InstanceName);
            if (currentlyJoinedInstanceContainer != null)
                sceneContents.InsertInstance(currentlyJoinedInstanceContainer, InstanceName);
        }

        public override void Destroy(ITransactionApi trans)
        {
            if (currentlyJoinedGroup != null)
                trans.GroupInstanceDelete(currentlyJoinedGroup, InstanceName);
            currentlyJoinedGroup = null;
            if (currentlyJoinedInstanceContainer != null)
                sceneContents.RemoveInstance(currentlyJoinedInstanceContainer, InstanceName);
            currentlyJoinedInstanceContainer = null;
            // Replacing the instance with an empty one drops its Attached link before the group it
            // names is deleted.
            var instanceTransform = new Instance();
            trans.ModifyInstance(InstanceName, instanceTransform);

            trans.Delete(GroupName);
            trans.Delete(InstanceName);

            GroupName = null;
            InstanceName = null;
        }
    }
}
