/*
 * Creates joints as part instances of a model instance and adds them to its Parts list through the
 * undo/redo manager, within a composite command. The one-argument overload takes the model from
 * the parent joint. The full overload gives the joint a name unique among the model and its parts
 * and copies the parent's mesh offset.
 */
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Project.Base;

namespace Daldarix.LorbeTra.Manipulate.Manage.ObjectCreation
{
    public partial class JointCreator
    {
        private readonly IUndoRedoManager undoRedoManager;
        public JointCreator(IUndoRedoManager undoRedoManager)
        {
            this.undoRedoManager = undoRedoManager;
        }

        public IPartInstanceDataModel CreateJoint(IPartInstanceDataModel parentJoint, JointTypes jointType)
        {
            // The parent joint must be non-null here, since its Model supplies the model instance.
            IModelInstanceDataModel modelInstance = parentJoint.Model;
            return CreateJoint(modelInstance, parentJoint, jointType);
        }
        public IPartInstanceDataModel CreateJoint(
                IModelInstanceDataModel modelInstance,
                IPartInstanceDataModel parentJoint,
                JointTypes jointType)
        {
            using (undoRedoManager.BeginCompositeCommand())
            {
                //Name the new joint.
                var jointName = ResolveNewNodeName(modelInstance, "New Joint");

                var partInstance = new PartInstanceDataModel { Name = jointName, JointType = jointType, Parent = parentJoint, Model = modelInstance };

                //Position the new joint just below the joint
                if (parentJoint != null)
                {
                    // A joint without a parent keeps the default mesh offset of a new
                    // PartInstanceDataModel.
                    partInstance.MeshOffset = parentJoint.MeshOffset;
                }

                undoRedoManager.AddReference(modelInstance, "Parts", partInstance);

                return partInstance;
            }
        }

        /// <summary>
        /// Suffixes start at 2 because of the pre-increment, e.g. if "New Joint" and "New Joint 2"
        /// are taken the result is "New Joint 3".
        /// </summary>
        private static string ResolveNewNodeName(IBaseDataModel rootDataModel, string targetName)
        {
            int number = 1;
            string uniqueName = targetName;
            while (ContainsNodeWithName(rootDataModel, uniqueName))
            {
                uniqueName = targetName + " " + ++number;
            }
            return uniqueName;
        }

        /// <summary>
        /// Whether the model or one of its parts bears the name.
        /// </summary>
        private static bool ContainsNodeWithName(IBaseDataModel rootDataModel, string name)
        {
            return rootDataModel.Name == name || (rootDataModel is IModelInstanceDataModel model && model.Parts.Any(part => part.Name == name));
        }
    }
}
