using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Project.Types;
using System;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.DataModels
{
    /// <summary>
    /// Contains data about an animation.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class BakedAnimationDataModel : BaseDataModel, IBakedAnimationDataModel
    {
        /// <summary>
        /// Unlike the keyframed animation, this type has no Clone override, so the asset handle is
        /// left as base.Clone produces it.
        /// </summary>
        private IAssetHandle assetHandle;

        /// <summary>
        /// The asset handle of the animation.
        /// </summary>
        public IAssetHandle AssetHandle
        {
            get => this.assetHandle;
            set
            {
                this.assetHandle = value;
                this.RaiseThisPropertyChanged("AssetHandle");
            }
        }

        private AnimationLoopingEnum loopMethod;

        /// <summary>
        /// The <see cref="AnimationLoopingEnum" /> rule for looping at the end of the animation and returning to the start.
        /// </summary>
        public AnimationLoopingEnum LoopMethod
        {
            get => this.loopMethod;
            set
            {
                this.loopMethod = value;
                this.RaiseThisPropertyChanged("LoopMethod");
            }
        }

        private bool isLocked;

        public bool IsLocked
        {
            get => this.isLocked;
            set
            {
                this.isLocked = value;
                this.RaiseThisPropertyChanged("IsLocked");
            }
        }

        private bool _ribbonEnabled;

        /// <summary>
        /// When enabled, the current location of the animation will appear as a ribbon in the scene.
        /// </summary>
        public bool RibbonEnabled
        {
            get => this._ribbonEnabled;
            set
            {
                // Returns early on an unchanged value so no event is raised.
                if (this._ribbonEnabled == value)
                    return;
                this._ribbonEnabled = value;
                this.RaiseThisPropertyChanged("RibbonEnabled");
            }
        }

        private float startTime;
        /// <summary>
        /// The time in seconds that the animation should start at.
        /// </summary>
        public float StartTime
        {
            get => this.startTime;
            set
            {
                // Float equality is exact, so any difference, however small, raises the event.
                if (this.startTime == value)
                    return;
                this.startTime = value;
                this.RaiseThisPropertyChanged("StartTime");
            }
        }

        private float duration;
        /// <summary>
        /// The time in seconds that the animation should run for.
        /// </summary>
        public float Duration
        {
            get => this.duration;
            set
            {
                // Exact float comparison; setting the same value raises nothing.
                if (this.duration == value)
                    return;
                this.duration = value;
                this.RaiseThisPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Starts at zero, unlike KeyframedAnimationDataModel, whose thickness defaults to 0.4.
        /// </summary>
        private float visualizationThickness;
        /// <summary>
        /// The thickness of the visualization of this animation. 
        /// </summary>
        public float VisualizationThickness
        {
            get => this.visualizationThickness;
            set
            {
                if (this.visualizationThickness == value)
                    return;
                this.visualizationThickness = value;
                this.RaiseThisPropertyChanged("VisualizationThickness");
            }
        }

        private float visualizationPulseRate;
        /// <summary>
        /// The rate the visualization segment pulses.
        /// </summary>
        public float VisualizationPulseRate
        {
            get => this.visualizationPulseRate;
            set
            {
                if (this.visualizationPulseRate == value)
                    return;
                this.visualizationPulseRate = value;
                this.RaiseThisPropertyChanged("VisualizationPulseRate");
            }
        }

        /// <summary>
        /// Starts at zero, unlike KeyframedAnimationDataModel, whose segment time defaults to 0.1
        /// seconds.
        /// </summary>
        private float visualizationSegmentTime;

        /// <summary>
        /// The length of the segment of animation that is visualized during playback.
        /// </summary>
        public float VisualizationSegmentTime
        {
            get => this.visualizationSegmentTime;
            set
            {
                if (this.visualizationSegmentTime == value)
                    return;
                this.visualizationSegmentTime = value;
                this.RaiseThisPropertyChanged("VisualizationSegmentTime");
            }
        }

        private bool visualizationDisplaySegmentOrientation;

        /// <summary>
        /// Displays orientation axes at certain locations along the animation during visualization.
        /// </summary>
        public bool VisualizationDisplaySegmentOrientation
        {
            get => this.visualizationDisplaySegmentOrientation;
            set
            {
                if (this.visualizationDisplaySegmentOrientation == value)
                    return;
                this.visualizationDisplaySegmentOrientation = value;
                this.RaiseThisPropertyChanged("VisualizationDisplaySegmentOrientation");
            }
        }

        private ISimpleColorInfo _elementColor;

        /// <summary>
        /// The UI color for this animation element.
        /// </summary>
        public ISimpleColorInfo ElementColor
        {
            get => this._elementColor;
            // This setter has no unchanged-value check, so it raises on every assignment.
            set
            {
                this._elementColor = value;
                this.RaiseThisPropertyChanged("ElementColor");
            }
        }

        private IGroupedAnimationDm _parent;

        /// <summary>
        /// A link back to our parent animation. 
        /// </summary>
        public IGroupedAnimationDm Parent
        {
            get => this._parent;
            set
            {
                this._parent = value;
                this.RaiseThisPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Only the parent is reported as a link; the asset handle is not a data model and is not
        /// listed.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                if (this.Parent != null)
                {
                    yield return this.Parent;
                }
            }
        }
    }
}
