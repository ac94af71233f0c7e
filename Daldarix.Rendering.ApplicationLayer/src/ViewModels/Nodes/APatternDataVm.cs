/*
 * Base view models that expose a pattern instance's pattern data, meaning its distance, rotation
 * and scale matrices, as editable Float3 values in degrees and per-axis scale factors. Each setter
 * clones the current pattern data, replaces one matrix or flag, and writes the clone back as
 * "PatternData" through the UI changer. That write and a formation re-apply happen inside one
 * composite command, and the setter then raises its own change. PropertyChanged events from the
 * data model are moved onto the dispatcher thread and re-raised as changes of the derived
 * properties, unless the pattern data is no longer a T. The relative variant adds three flags and
 * raises them before the base properties.
 */
using System;
using System.Linq;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics;
using Daldarix.Common.Interfaces;
using System.ComponentModel;
using Daldarix.Common.Project;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
    /// <summary>
    /// PatternData is null whenever the data model's pattern data is not a T, and every getter then
    /// falls back to a zero or false value.
    /// </summary>
    public abstract class APatternDataVm<T> : DispatcherViewModel, IPatternDataVm, IDisposable
        where T : APatternData
    {
        //To avoid floating point calculation domain errors floats are compared with a matching good enough epsilon
        protected const float Epsilon = 0.0001f;

        /// <summary>
        /// Lower bound on the magnitude of each scale component and of the overall scale. It keeps
        /// the divisions in the PatternScale and PatternOverallScale setters away from zero.
        /// </summary>
        private const double MinScale = 0.001;

        /// <summary>
        /// Equals 180/π and converts between radians and degrees in PatternRotation.
        /// </summary>
        private const double RadiansToDegrees = 57.29577951308232;

        private readonly IUiChanger _uiChanger;

        private IPatternInstanceDm _dataModel;

        // To detect redundant calls
        private bool _isDisposed;
        private readonly IFormationManager _formationManager;

        protected APatternDataVm(IUiChanger uiChanger, IFormationManager formationManager, IComposerProductSettings productSettings)
        {
            _uiChanger = uiChanger;
            _formationManager = formationManager;
            FeatureSettings = productSettings.FeatureSettings;
        }

        /// <summary>
        /// The finalizer path only marks the instance as disposed. Only Dispose() clears DataModel,
        /// which detaches the PropertyChanged handler.
        /// </summary>
        ~APatternDataVm() => Dispose(false);

        /// <summary>
        /// Disposes of this class
        /// </summary>
        /// <param name="isDisposing">When true, does a full disposal, when false, does a finalizer disposal</param>
        private void Dispose(bool isDisposing)
        {
            //Check if this class has already been disposed
            if (_isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                // Going through the property setter unsubscribes PatternInstanceDmPropertyChanged
                // from the old data model.
                DataModel = null;
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Disposes the class
        /// </summary>
        public void Dispose() => Dispose(true);

        public IFeatureSettings FeatureSettings { get; }

        public T PatternData => DataModel?.PatternData as T;

        /// <summary>
        /// Datamodel that has the pattern data associated with it
        /// </summary>
        public IPatternInstanceDm DataModel 
        {
            get { return _dataModel; }

            set
            {
                // The old model is unsubscribed before the new one is subscribed. Assigning the
                // same instance again therefore still leaves exactly one subscription.
                if (_dataModel != null)
                {
                    _dataModel.PropertyChanged -= PatternInstanceDmPropertyChanged;
                }

                _dataModel = value;

                if (_dataModel != null)
                {
                    _dataModel.PropertyChanged += PatternInstanceDmPropertyChanged;
                }
            }
        }

        public virtual Float3 PatternDistance
        {
            // Reads only the translation part D of the distance matrix, and returns a zero vector
            // when there is no pattern data.
            get { return PatternData?.Distance.D ?? new Float3(); }
            set
            {
                Matrix34 newMat = Matrix34.BuildOrthonormal(value);
                // D is set explicitly because it is the only part the getter reads back.
                newMat.D = value;

                //brackets added to scope the use of transaction
                using (_uiChanger.BeginCompositeCommand())
                {
                    // The current pattern data is left as it is, and the changer receives a new
                    // object.
                    APatternData newPatternData = (APatternData)PatternData.Clone();
                    newPatternData.Distance = newMat;
                    _uiChanger.ChangeProperty(DataModel, "PatternData", newPatternData);
                    ApplyFormation();
                }

                RaiseThisPropertyChanged("PatternDistance");
            }
        }

        public virtual Float3 PatternRotation
        {
            get
            {
                if (PatternData == null)
                {
                    return new Float3();
                }

                // Only the angles are used, and they come out in radians. Multiplying per
                // component turns π/2 into 90.
                Matrix34.Decompose(PatternData.Rotation, out _, out _, out var angles);
                return angles * new Float3(RadiansToDegrees, RadiansToDegrees, RadiansToDegrees);
            }
            set
            {
                // The current position and scale are kept, and only the angles are replaced,
                // converted from degrees: 90 becomes π/2.
                Matrix34.Decompose(PatternData.Rotation, out var pos, out var scale, out _);
                var angle = value / new Float3(RadiansToDegrees, RadiansToDegrees, RadiansToDegrees);

                Matrix34 newMat = Matrix34.Compose(pos, scale, angle);

                //brackets added to scope the use of transaction
                using (_uiChanger.BeginCompositeCommand())
                {
                    APatternData newPatternData = (APatternData)PatternData.Clone();
                    newPatternData.Rotation = newMat;
                    _uiChanger.ChangeProperty(DataModel, "PatternData", newPatternData);
                    ApplyFormation();
                }

                RaiseThisPropertyChanged("PatternRotation");
            }
        }

        public virtual Float3 PatternScale
        {
            get
            {
                if (PatternData == null)
                {
                    return new Float3();
                }

                // The scale of each axis is the length of the matrix's A, B and C vectors. For
                // example A=(2,0,0), B=(0,3,0) and C=(0,0,0.5) give (2,3,0.5). These lengths are
                // never negative.
                Float3 a = PatternData.Scale.A;
                var x = a.Magnitude();
                a = PatternData.Scale.B;
                var y = a.Magnitude();
                a = PatternData.Scale.C;
                return new Float3(x, y, a.Magnitude());
            }
            set
            {
                //Avoid scaling a pattern factor to zero, since this could be problematic 
                //when the overall scale is calculated, and a division by zero would occur.
                value = new Float3(
                    Math.Sign(value.X) >= 0 ? Math.Max(Math.Abs(value.X), MinScale) : -Math.Max(Math.Abs(value.X), MinScale),
                    Math.Sign(value.Y) >= 0 ? Math.Max(Math.Abs(value.Y), MinScale) : -Math.Max(Math.Abs(value.Y), MinScale),
                    Math.Sign(value.Z) >= 0 ? Math.Max(Math.Abs(value.Z), MinScale) : -Math.Max(Math.Abs(value.Z), MinScale));

                // value / PatternScale is the per-axis ratio applied on top of the current matrix.
                // With a current scale of (2,3,0.5) and a new value of (4,3,0.5), the ratio is
                // (2,1,1). A negative requested component gives a negative ratio.
                Matrix34 mat = Matrix34.Scale(value / PatternScale) * PatternData.Scale;

                //brackets added to scope the use of transaction
                using (_uiChanger.BeginCompositeCommand())
                {
                    APatternData newPatternData = (APatternData)PatternData.Clone();
                    newPatternData.Scale = mat;
                    _uiChanger.ChangeProperty(DataModel, "PatternData", newPatternData);
                    ApplyFormation();
                }

                RaiseThisPropertyChanged("PatternScale");
            }
        }

        public virtual double PatternOverallScale
        {
            get
            {
                var scales = PatternScale;
                // The mean of the absolute components. For example (2,3,0.5) gives 5.5/3 ≈ 1.833.
                return (Math.Abs(scales.X) + Math.Abs(scales.Y) + Math.Abs(scales.Z)) / 3.0f;
            }
            set
            {
                //***Clamp pattern scale
                value = Math.Max(value, MinScale);
                Float3 existingOverallScales = PatternScale;
                double overallScaleValue = PatternOverallScale;

                // Every component is scaled by value/overall, which keeps the proportions between
                // axes. Raising an overall scale of 1.833 to 3.667 turns (2,3,0.5) into (4,6,1).
                Float3 newScale = new Float3(
                    existingOverallScales.X * value / overallScaleValue,
                    existingOverallScales.Y * value / overallScaleValue,
                    existingOverallScales.Z * value / overallScaleValue);

                // No change is written when the result is already within Epsilon of the current
                // scale on every axis.
                if (Float3.Matches(PatternScale, newScale, Epsilon))
                {
                    return;
                }

                PatternScale = newScale;
            }
        }

        protected virtual void PatternInstanceDmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events can arrive on another thread. The handler re-queues itself on the dispatcher
            // with the same arguments and returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(PatternInstanceDmPropertyChanged),
                                          sender, e);
                return;
            }

            // When the pattern data has been replaced by another type, or DataModel is null,
            // nothing is raised.
            if (PatternDataTypeChanged())
            {
                return;
            }

            // Raise property changed on distance, rotation, scale if patterndata changed
            if (e.PropertyName.Equals("PatternData"))
            {
                RaisePropertyChanged("PatternDistance");
                RaisePropertyChanged("PatternRotation");
                RaisePropertyChanged("PatternScale");
                RaisePropertyChanged("PatternOverallScale");
            }
        }

        /// <summary>
        /// True also when DataModel is null or has no pattern data.
        /// </summary>
        protected bool PatternDataTypeChanged() => !(DataModel?.PatternData is T);

        public void ReconstructPattern()
        {
            _formationManager.ReconstructPattern(DataModel);
        }

        public void ApplyFormation()
        {
            // Called inside each setter's composite command, after the new pattern data has been
            // written.
            _formationManager.ApplyFormation(DataModel);
        }
    }

    public abstract class ARelativePatternDataVm<T> : APatternDataVm<T>
        where T : ARelativePatternData
    {
        /// <summary>
        /// The derived class keeps its own reference because the base class's field is private.
        /// </summary>
        private readonly IUiChanger _uiChanger;

        protected ARelativePatternDataVm(IUiChanger uiChanger, IFormationManager formationManager, IComposerProductSettings productSettings)
            : base(uiChanger, formationManager, productSettings)
        {
            _uiChanger = uiChanger;
        }

        public bool RelativeCalculationDistance
        {
            get
            {
                var relativePatternData = PatternData as ARelativePatternData;
                return relativePatternData?.RelativeDistance ?? false;
            }
            set
            {
                //brackets added to scope the use of transaction
                using (_uiChanger.BeginCompositeCommand())
                {
                    // Cast through APatternData to reach Clone, then back, so that only the flag
                    // differs from the current data.
                    ARelativePatternData newPattern = (ARelativePatternData)((APatternData)PatternData).Clone();
                    newPattern.RelativeDistance = value;
                    _uiChanger.ChangeProperty(DataModel, "PatternData", newPattern);
                    ApplyFormation();
                }

                RaiseThisPropertyChanged("RelativeCalculationDistance");
            }
        }

        public bool RelativeCalculationRotation
        {
            get
            {
                var relativePatternData = PatternData as ARelativePatternData;
                return relativePatternData?.RelativeRotation ?? false;
            }
            set
            {
                //brackets added to scope the use of transaction
                using (_uiChanger.BeginCompositeCommand())
                {
                    ARelativePatternData newPattern = (ARelativePatternData)((APatternData)PatternData).Clone();
                    newPattern.RelativeRotation = value;
                    _uiChanger.ChangeProperty(DataModel, "PatternData", newPattern);
                    ApplyFormation();
                }

                RaiseThisPropertyChanged("RelativeCalculationRotation");
            }
        }

        public bool RelativeCalculationScale
        {
            get
            {
                var relativePatternData = PatternData as ARelativePatternData;
                return relativePatternData?.RelativeScale ?? false;
            }
            set
            {
                //brackets added to scope the use of transaction
                using (_uiChanger.BeginCompositeCommand())
                {
                    ARelativePatternData newPattern = (ARelativePatternData)((APatternData)PatternData).Clone();
                    newPattern.RelativeScale = value;
                    _uiChanger.ChangeProperty(DataModel, "PatternData", newPattern);
                    ApplyFormation();
                }

                RaiseThisPropertyChanged("RelativeCalculationScale");
            }
        }

        protected override void PatternInstanceDmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedEventHandler(PatternInstanceDmPropertyChanged),
                                          sender, e);
                return;
            }

            if (PatternDataTypeChanged())
            {
                return;
            }

            // Raise property changed on relative distance, relative rotation, relative scale if patterndata changed
            if (e.PropertyName.Equals("PatternData"))
            {
                RaisePropertyChanged("RelativeCalculationDistance");
                RaisePropertyChanged("RelativeCalculationRotation");
                RaisePropertyChanged("RelativeCalculationScale");
            }

            //call base property changed to raise distance, rotation, & scale changes
            base.PatternInstanceDmPropertyChanged(this, e);
        }
    }
}
