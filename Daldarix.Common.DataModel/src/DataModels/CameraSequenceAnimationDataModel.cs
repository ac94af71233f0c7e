/*
 * Serializable data model for a camera sequence animation. It holds the sequence data, looping
 * mode, lock, ribbon and color settings, an optional parent group and an observable list of
 * camera-switch keyframes. Each setter raises a property-change notification, but RibbonEnabled
 * skips it when the value is unchanged. The keyframes are reported as data references and the
 * parent only as a link reference. Clone swaps in a clone of the keyframe list instead of the
 * reference the base copy would share.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class CameraSequenceAnimationDataModel : BaseDataModel, ICameraSequenceAnimationDataModel
    {
        private ISequenceAnimationData<ICameraDataModel> sequenceAnimationData;
        private AnimationLoopingEnum loopMethod;
        private bool isLocked;

        /// <summary>
        /// Set by the initializer, so it is non-null for every instance built through a
        /// constructor. Keyframes exposes it only as IObservableEnumerable, so callers of that
        /// property enumerate and observe it rather than edit it.
        /// </summary>
        private ObservableList<ICameraSwitchKeyframeDm> _keyFrames = new ObservableList<ICameraSwitchKeyframeDm>();

        private bool _ribbonEnabled = false;
        
        private ISimpleColorInfo _elementColor;
        
        private IGroupedAnimationDm _parent = null;

        public ISequenceAnimationData<ICameraDataModel> SequenceAnimationData
        {
            get { return sequenceAnimationData; }
            set
            {
                sequenceAnimationData = value;
                RaiseThisPropertyChanged("SequenceAnimationData");
            }
        }

        public AnimationLoopingEnum LoopMethod
        {
            get { return loopMethod; }
            set
            {
                loopMethod = value;
                RaiseThisPropertyChanged("LoopMethod");
            }
        }

        public bool IsLocked {
            get { return isLocked; }
            set {
                isLocked = value;
                RaiseThisPropertyChanged( "IsLocked" );
            }
        }

        public bool RibbonEnabled {
            get { return _ribbonEnabled; }
            set
            {
                if( _ribbonEnabled == value )
                    return;
                _ribbonEnabled = value;
                RaiseThisPropertyChanged( "RibbonEnabled" );
            }
        }

        public ISimpleColorInfo ElementColor
        {
            get { return _elementColor; }
            set
            {
                _elementColor = value;
                RaiseThisPropertyChanged( "ElementColor" );
            }
        }

        public IGroupedAnimationDm Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                RaiseThisPropertyChanged( "Parent" );
            }
        }

        public IObservableEnumerable<ICameraSwitchKeyframeDm> Keyframes
        {
            get { return _keyFrames; }
        }

        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get { return Keyframes; }
        }

        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // With no parent this yields nothing, and AllReferences then contains only the
                // keyframes.
                if( Parent != null )
                {
                    yield return Parent;
                }
            }
        }

        public override object Clone(bool replaceGuid)
        {
            CameraSequenceAnimationDataModel clone = base.Clone(replaceGuid) as CameraSequenceAnimationDataModel;
            // Without this line, the copy and the source would point at the same keyframe list
            // object left by MemberwiseClone.
            clone._keyFrames = ( ObservableList<ICameraSwitchKeyframeDm> )this._keyFrames.Clone();
            return clone;
        }
    }
}
