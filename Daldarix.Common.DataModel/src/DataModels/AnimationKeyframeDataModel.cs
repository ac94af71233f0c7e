using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using System;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Contains data about an animation keyframe.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class AnimationKeyframeDataModel : BaseDataModel,IAnimationKeyframeDataModel, IWorldAimableDataModel
    {
        public AnimationKeyframeDataModel()
        {
            // The backing field already defaults to false; the explicit set goes through the
            // setter, so a PropertyChanged event is raised during construction.
            IsBeingSimulated = false;
        }

        private float time;

        /// <summary>
        /// The time in seconds that this keyframe exists at.
        /// </summary>
        public float Time
        {
            get => this.time;
            // Raises on every assignment, even when the value is unchanged, so listeners see
            // repeated notifications for the same time.
            set
            {
                this.time = value;
                this.RaiseThisPropertyChanged("Time");

            }
        }

        private IAnimationKeyframeChannelSet channelData;

        /// <summary>
        /// The data about the float matrix channel set for this item. It is in world space.
        /// </summary>
        public IAnimationKeyframeChannelSet ChannelData
        {
            get => this.channelData;
            // Setting null is allowed; the capability getters below then report false rather than
            // throwing.
            set
            {
                this.channelData = value;
                this.RaiseThisPropertyChanged("ChannelData");

            }
        }

        private bool _hidden;

        public bool Hidden
        {
            get => this._hidden;
            set
            {
                this._hidden = value;
                this.RaiseThisPropertyChanged("Hidden");
            }
        }

        /// <summary>
        /// Whether or not this matrix channel set has movement data.
        /// </summary>
        public bool IsMovable
        {
            // A keyframe with no channel set is treated as having no position data.
            get
            {
                if (this.channelData == null)
                {
                    return false;
                }
                return this.ChannelData.HasMatrixData("Position");
            }
        }

        /// <summary>
        /// Whether or not this matrix channel set has rotation data.
        /// </summary>
        public bool IsRotatable
        {
            // The check uses the "Position" channel, the same key as IsMovable, so this always
            // matches IsMovable.
            get
            {
                if (this.channelData == null)
                {
                    return false;
                }
                return this.ChannelData.HasMatrixData("Position");
            }
        }

        /// <summary>
        /// Whether or not this matrix channel set has scale data.
        /// </summary>
        public bool IsScalable
        {
            // The check uses the "Position" channel, the same key as IsMovable, so this always
            // matches IsMovable.
            get
            {
                if (this.channelData == null)
                {
                    return false;
                }
                return this.ChannelData.HasMatrixData("Position");
            }
        }

        private bool isBeingSimulated;

        /// <summary>
        /// Whether or not Animation Dynamics is simulating this Keyframe.
        /// </summary>
        public bool IsBeingSimulated
        {
            get => this.isBeingSimulated;
            set
            {
                this.isBeingSimulated = value;
                this.RaiseThisPropertyChanged("IsBeingSimulated");

            }
        }

        private bool isLocked;

        /// <summary>
        /// Whether or not this object is locked.
        /// </summary>
        public bool IsLocked
        {
            get => this.isLocked;
            set
            {
                this.isLocked = value;
                this.RaiseThisPropertyChanged("IsLocked");

            }
        }

        /// <summary>
        /// Whether or not this matrix channel set has target 
        /// </summary>
        public bool IsAimable
        {
            // A keyframe with no channel set is treated as not aimable; otherwise aimability
            // follows the presence of a "Target" channel.
            get
            {
                if (this.channelData == null)
                {
                    return false;
                }
                return this.ChannelData.HasMatrixData("Target");
            }
        }

        /// <summary>
        /// The channel set is cloned separately so the copy does not share it with this keyframe; a
        /// null channel set stays null in the copy.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            //ensure we clone our channel data if we have any
            AnimationKeyframeDataModel retVal = (AnimationKeyframeDataModel)base.Clone(replaceGuid);
            if (this.ChannelData != null)
                retVal.ChannelData = (IAnimationKeyframeChannelSet)this.ChannelData.Clone();
            return retVal;
        }
    }
}
