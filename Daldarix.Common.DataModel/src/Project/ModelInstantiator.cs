/*
 * Builds a model instance from a set of inventory parts and attaches it to a model set or a scene.
 * The single method sets the instance's name, position and mesh offset, and marks it as a car,
 * prop or turntable where asked. It then gives the instance a root part plus one child part per
 * inventory part. All of this runs inside one composite command of the undo/redo manager supplied
 * at construction, and the last step registers the instance on its parent through that manager.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.Project
{
    public class ModelInstantiator : IModelInstantiator
    {
        private readonly IUndoRedoManager undoRedoManager;

        public ModelInstantiator(IUndoRedoManager undoRedoManager)
        {
            this.undoRedoManager = undoRedoManager;
        }

        public IModelInstanceDataModel CreateModelForPartSet(IEnumerable<IInventoryPartDataModel> parts,
            Matrix34 matrix,
            Matrix34 meshOffset,
            string name,
            ModelInstanceTypes instanceType,
            IBaseDataModel modelParent)
        {
            // The using block ends the composite command on every exit, including the return below
            // and each exception thrown inside it.
            using (undoRedoManager.BeginCompositeCommand())
            {
                var modelInstance = new ModelInstanceDataModel
                {
                    Name = name,
                    Position = matrix,
                    MeshOffset = meshOffset
                };

                switch (instanceType)
                {
                    case (ModelInstanceTypes.Car):
                        modelInstance.IsCar = true;
                        // Car, Prop and Turntable each set only their own flag and then jump to
                        // the Model case, so all four types share the same part building; a Car
                        // instance has IsCar true and IsProp false.
                        goto case ModelInstanceTypes.Model; // Car implies preview part.
                    case (ModelInstanceTypes.Prop):
                        modelInstance.IsProp = true;
                        goto case ModelInstanceTypes.Model; // Prop implies preview part.
                    case (ModelInstanceTypes.Turntable):
                        modelInstance.IsTurntable = true;
                        goto case ModelInstanceTypes.Model; // Turntable implies preview part.
                    case (ModelInstanceTypes.Model):
                    {
                        // This will create a root part with a rigidbody that all other pieces will be connected to.
                        // This rigidbody will also be used to position all preview parts.
                        var rootPartInstanceModel = new PartInstanceDataModel
                        {
                            Name = string.Format("{0} (Root)", name),
                            Model = modelInstance
                        };
                        // The root is added first and holds no inventory part; for a name such as
                        // "Racer" it is called "Racer (Root)".
                        modelInstance.AddPart(rootPartInstanceModel);

                        // With an empty parts sequence the instance ends up holding only the root
                        // part.
                        foreach (var part in parts)
                        {
                            var partInstanceModel = new PartInstanceDataModel
                            {
                                Name = part.Name,
                                InventoryPart = part,
                                Model = modelInstance,
                                Parent = rootPartInstanceModel
                            };
                            modelInstance.AddPart(partInstanceModel);
                        }
                        // The parent's type picks the property that will reference the instance,
                        // "Models" on a model set and "Props" on a scene; any other parent throws
                        // after the parts have been built.
                        if (modelParent is IModelSetDataModel)
                        {
                            undoRedoManager.AddReference(modelParent, "Models", modelInstance);
                        }
                        else if (modelParent is ISceneDataModel)
                        {
                            undoRedoManager.AddReference(modelParent, "Props", modelInstance);
                        }
                        else
                        {
                            throw new NotImplementedException();
                        }

                        return modelInstance;
                    }

                    // Any instance type value other than the four above is rejected.
                    default:
                        throw new ApplicationException("Unhandled mode");
                }
            }
        }
    }
}
