/*
 * Holds the settings for a sequence animation over material data models: its sequence data,
 * looping mode, lock and ribbon flags, a display color and an optional parent group. Every setter
 * raises a change notification named after its property, and the parent, when set, is reported as
 * the model's only link reference.
 */
using System;
using System.Reflection;

using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
#pragma warning disable 618
    [Obfuscation(Exclude = true)]
#pragma warning restore 618
    public class MaterialSequenceAnimationDataModel : BaseDataModel, IMaterialSequenceAnimationDataModel
    {
        /// <summary>
        /// Starts null and nothing here creates one, so readers must handle a missing value.
        /// </summary>
        private ISequenceAnimationData<IInventoryMaterialDataModel> sequenceAnimationData;
        public ISequenceAnimationData<IInventoryMaterialDataModel> SequenceAnimationData
        {
            get { return sequenceAnimationData; }
            set
            {
                sequenceAnimationData = value;
                RaiseThisPropertyChanged("SequenceAnimationData");
            }
        }

        private AnimationLoopingEnum loopMethod;
        public AnimationLoopingEnum LoopMethod
        {
            get { return loopMethod; }
            set
            {
                loopMethod = value;
                RaiseThisPropertyChanged("LoopMethod");
            }
        }

        private bool isLocked;
        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                isLocked = value;
                RaiseThisPropertyChanged("IsLocked");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies only when the value actually changes, so
        /// assigning false to a fresh instance raises nothing.
        /// </summary>
        private bool _ribbonEnabled = false;
        public bool RibbonEnabled
        {
            get { return _ribbonEnabled; }
            set
            {
                if (_ribbonEnabled == value)
                {
                    return;
                }

                _ribbonEnabled = value;
                RaiseThisPropertyChanged("RibbonEnabled");
            }
        }

        private ISimpleColorInfo _elementColor;
        public ISimpleColorInfo ElementColor
        {
            get { return _elementColor; }
            set
            {
                _elementColor = value;
                RaiseThisPropertyChanged("ElementColor");
            }
        }

        private IGroupedAnimationDm _parent;
        public IGroupedAnimationDm Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                RaiseThisPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// An iterator: it yields one item when Parent is set and nothing otherwise, and Parent is
        /// read each time the sequence is enumerated, not when the property is read.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                if (Parent != null)
                {
                    yield return Parent;
                }
            }
        }
    }
}
