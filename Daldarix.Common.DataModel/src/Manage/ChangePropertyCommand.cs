using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Command to change persistent proprties of a data model
    /// </summary>
    public class ChangePropertyCommand : IUndoRedoCommand
    {
        #region Members
        private readonly IChanges changes;
        private readonly IBaseDataModel modifyDataModel;
        private readonly PropertyInfo propertyInfo;
        private ChangePropertyState state;
        /// <summary>
        /// Holds the new value before Do, and the value read back from the model after Undo, so
        /// that a redo restores what was actually current.
        /// </summary>
        private object value;
        private ChangeType? overrideChangeType;
        /// <summary>
        /// An empty string marks a command that can never coalesce when it targets an inventory
        /// material.
        /// </summary>
        readonly string genericParameterName;
        #endregion

        #region Properties
        public IUndoRedoState State
        {
            get { return state; }
        }

        /// <summary>
        /// ReflectedType is the type the PropertyInfo was obtained through, which can be a subclass
        /// of the declaring type.
        /// </summary>
        internal Type AffectedType
        {
            get { return propertyInfo.ReflectedType; }
        }
        #endregion

        #region Ctor

        public ChangePropertyCommand(IChanges changes, IBaseDataModel modifyDataModel, PropertyInfo propertyInfo, object value, ChangeType? changeType = null, string genericParameterName = "")
        {
            this.genericParameterName = genericParameterName;
            this.changes = changes;
            this.modifyDataModel = modifyDataModel;
            this.propertyInfo = propertyInfo;
            this.value = value;
            overrideChangeType = changeType;
        }

        // Being an IEnumerable is not sufficient
        private static bool MyInterfaceFilter(Type type, Object criteria)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                Type t = type.GetGenericArguments().First();
                if (typeof(IBaseDataModel).IsAssignableFrom(t))
                    return true;
            }
            return false;
        }
        #endregion

        #region IUndoRedoCommand Members

        public void Do()
        {
            // Collections of data models have to go through the reference commands so that add and
            // remove notifications are raised. This check runs before any state is captured.
            var find = propertyInfo.PropertyType.FindInterfaces(MyInterfaceFilter, null);
            if (find.Length != 0)
                throw new Exception("Can't use a ChangePropertyCommand to modify an IEnumerable property.  Use AddReferenceCommand or RemoveReferenceCommand instead.");

            object oldValue = propertyInfo.GetGetMethod().Invoke(modifyDataModel, null);
            // The old value is captured before the setter runs, so Undo can restore it even if the
            // setter throws part way through.
            state = new ChangePropertyState(oldValue);
            propertyInfo.GetSetMethod().Invoke(modifyDataModel, new[] { value });

            // Unless an override is given, the change is reported as Apply. Undo always reports
            // Undo instead.
            changes.RaisePropertyChanged(modifyDataModel, propertyInfo.Name, overrideChangeType ?? ChangeType.Apply);
        }

        public void Undo()
        {
            // We might have io.Save()-ed in between so don't assume "value" is valid
            value = propertyInfo.GetGetMethod().Invoke(modifyDataModel, null);
            propertyInfo.GetSetMethod().Invoke(modifyDataModel, new[] {state.Value});
            state = null;

            changes.RaisePropertyChanged(modifyDataModel, propertyInfo.Name, ChangeType.Undo);
        }

        /// <summary>
        /// Merging lets consecutive edits of one property collapse into a single undo step, for
        /// example while dragging a slider.
        /// </summary>
        public bool CanCoalesce(IUndoRedoCommand nextCommand)
        {
            var next = nextCommand as ChangePropertyCommand;
            if (next == null)
                return false;

            // For materials, both commands must carry the same non-empty generic parameter name.
            if (modifyDataModel is IInventoryMaterialDataModel)
            {
                if (genericParameterName.Equals(string.Empty))
                {
                    return false;
                }
                
                if (!genericParameterName.Equals(next.genericParameterName))
                {
                    return false;
                }
            }

            if (modifyDataModel is IPartInstanceDataModel)
            {
                if (this.propertyInfo.Name.Equals("Material"))
                {
                    // The revert bug was that one part could update and several others could be stuck on an undo-redo, as originally the code only checked
                    // that the last two commands were coalescible, i.e. both had a Material operation.  Simple fix is to never coalesce Material operations on a Part.
                    return false;
                }
            }

            if (modifyDataModel is IConfigurationDataModel)
            {
                if (this.propertyInfo.Name.Equals("PartRecords"))
                {
                    // Cannot coalesce partrecord changes, as this leaves the undoredo stack inconsistent
                    return false;
                }
            }
            
            // Changing these light properties switches the light's kind, so each change stays a
            // separate undo step.
            if ( modifyDataModel is ILightDataModel)
            {
                string propertyName = this.propertyInfo.Name;
                if (propertyName.Equals("LightType") || propertyName.Equals("AreaLightShape"))
                    return false;
            }

            // To coalesce, the commands need to be identical except for the value
            if (changes != next.changes)
                return false;
            if (modifyDataModel != next.modifyDataModel)
                return false;
            if (propertyInfo.Name != next.propertyInfo.Name)
                return false;

            return true;
        }

        public void DumpDebugData(string prefix)
        {
            // nothing to do
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            if (state != null)
                return string.Format("ChangePropertyCommand {0}.{1}={2} [state: {3}]", modifyDataModel.GetType().Name, propertyInfo.Name, value == null ? "null" : value.ToString(), state.Value);
            return string.Format("ChangePropertyCommand {0}.{1}={2}", modifyDataModel.GetType().Name, propertyInfo.Name, value == null ? "null" : value.ToString());
        }
        #endregion
    }

    /// <summary>
    /// Data is optional and is not used by ChangePropertyCommand itself.
    /// </summary>
    public class ChangePropertyState : IUndoRedoState
    {
        public object Value { get; }

        public object Data { get; }

        public ChangePropertyState(object value, object data = null)
        {
            Value = value;
            Data = data;
        }
    }
}
