/*
 * Exposes a scatter pattern's translation, rotation and scale as min/max pairs for the UI, each
 * stored as a Matrix34 inside ScatterPatternData. Every setter clones the current PatternData,
 * edits the clone, and pushes it with _uiChanger.ChangeProperty inside a composite command, then
 * calls ApplyFormation and raises its own change notification. When a new bound crosses its
 * partner on any axis, the setter also moves the partner so that min never exceeds max per axis.
 * The overall-scale properties turn one factor into a per-axis vector and go through PatternScale
 * or PatternScaleMax. Data-model changes come back through PatternInstanceDmPropertyChanged, which
 * moves to the dispatcher thread and refreshes the bindings declared in this class.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
   using System;
   using System.Windows.Input;
   using System.Windows.Threading;

   using Daldarix.Common.Base.Maths;
   using Daldarix.Common.Base.Types;
   using Daldarix.Common.DataModel.DataModels;
   using Daldarix.Common.DataModel.Manipulate;
   using Daldarix.Common.DataModel.Manage;
   using Daldarix.Common.DataModel.ViewModels;
   using Daldarix.Common.Interfaces.System;
   using Daldarix.Common.Project.Base;
   using Daldarix.Presentation.BasicControls;
   using Daldarix.LorbeTra.Manipulate.Interfaces;

   /// <summary>
   /// View model to <see cref="ScatterPatternData" /> which has a Ui with translation,
   /// rotation, and scaling of min and max in every axis direction.
   /// </summary>
   public class ScatterPatternDataVm : APatternDataVm<ScatterPatternData>
                                     , IScatterPatternDataVm
   {
      /// <summary>
      /// Each setter uses this to open a composite command around the property change and the
      /// ApplyFormation call that follows it.
      /// </summary>
      private readonly IUiChanger _uiChanger;

      /// <summary>
      /// Created on the first read of RandomizePatternCommand and reused after that. Running the
      /// command only calls ApplyFormation; it changes no pattern data itself.
      /// </summary>
      private ICommand _randomizePatternCommand;

      /// <summary>
      /// Initializes a new instance of the <see cref="ScatterPatternDataVm" /> class.
      /// </summary>
      /// <param name="uiChanger"> Changer UI. </param>
      /// <param name="formationManager"> The formation manager. </param>
      /// <param name="productSettings"> The product settings. </param>
      public ScatterPatternDataVm(IUiChanger uiChanger, IFormationManager formationManager, IComposerProductSettings productSettings)
         : base(uiChanger, formationManager, productSettings)
      {
         _uiChanger = uiChanger;
      }

      /// <summary>
      /// Gets or sets a value indicating whether the scaling of an instance is always uniform or not.
      /// </summary>
      public bool PatternUniformScale
      {
         // Reports false when no pattern data is attached.
         get => PatternData?.UniformScale ?? false;

         set
         {
            using (_uiChanger.BeginCompositeCommand())
            {
               // Scale is set in the pattern instance model so don't directly update the pattern data model.
               var ppData = (ScatterPatternData)DataModel.PatternData.Clone();

               // Only the clone is edited, so DataModel.PatternData is replaced as a whole through
               // ChangeProperty and never changed in place.
               ppData.UniformScale = value;

               _uiChanger.ChangeProperty(DataModel, "PatternData", ppData);

               // Runs inside the same composite command as the property change above.
               ApplyFormation();
            }

            // Raised after the using block has disposed the composite command.
            RaiseThisPropertyChanged(nameof(PatternUniformScale));
         }
      }

      /// <summary>
      /// Gets or sets the distance between an instance and the pattern root.
      /// </summary>
      public override Float3 PatternDistance
      {
         get
         {
            var pattern = PatternData;
            if (pattern == null)
            {
               // With no pattern data, a default-constructed Float3 is returned.
               return new Float3();
            }

            // Only the translation column D is exposed. The basis columns A to C of Distance are
            // not visible through this property.
            return pattern.Distance.D;
         }

         set
         {
            // The whole Distance matrix is rebuilt. BuildOrthonormal(value) supplies the A to C
            // columns and D takes the value, so the previous basis columns of Distance are not
            // kept.
            var newDistance = Matrix34.BuildOrthonormal(value);
            newDistance.D = value;

            using (_uiChanger.BeginCompositeCommand())
            {
               var toData = (ScatterPatternData)PatternData.Clone();
               toData.Distance = newDistance;

               // Check to see if the max min are invalid.
               if (toData.Distance.D.X > toData.DistanceMax.D.X ||
                   toData.Distance.D.Y > toData.DistanceMax.D.Y ||
                   toData.Distance.D.Z > toData.DistanceMax.D.Z)
               {
                  // Grow max range to contain min range.
                  var max = new Float3
                            {
                               X = Math.Max(toData.Distance.D.X, toData.DistanceMax.D.X),
                               Y = Math.Max(toData.Distance.D.Y, toData.DistanceMax.D.Y),
                               Z = Math.Max(toData.Distance.D.Z, toData.DistanceMax.D.Z)
                            };

                  // The grown max takes its basis columns from the new min matrix and not from the
                  // old DistanceMax. Only D is the per-axis maximum. For example, min D (5,0,0)
                  // with max D (3,2,2) gives max D (5,2,2).
                  var toDataMaxDistance = new Matrix34(
                                                      new Float3(newDistance.A),
                                                      new Float3(newDistance.B),
                                                      new Float3(newDistance.C),
                                                      max);

                  // After this step, each axis of the min D is no greater than the max D.
                  toData.DistanceMax = toDataMaxDistance;
               }

               // The min and any grown max go out as a single PatternData replacement.
               _uiChanger.ChangeProperty(DataModel, "PatternData", toData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(PatternDistance));
         }
      }

      /// <summary>
      /// Gets or sets the max bounds of the distance between an instance and the pattern root.
      /// </summary>
      public Float3 PatternDistanceMax
      {
         get
         {
            var pattern = PatternData;
            if (pattern == null)
            {
               return new Float3();
            }

            return pattern.DistanceMax.D;
         }

         set
         {
            // Unlike the min setter, this keeps the existing A to C columns of DistanceMax and
            // replaces only D.
            var newDistanceMax = new Matrix34(
                                             new Float3(PatternData.DistanceMax.A),
                                             new Float3(PatternData.DistanceMax.B),
                                             new Float3(PatternData.DistanceMax.C),
                                             value);

            using (_uiChanger.BeginCompositeCommand())
            {
               var piData = (ScatterPatternData)PatternData.Clone();
               piData.DistanceMax = newDistanceMax;

               // Check to see if the max min are invalid.
               if (piData.Distance.D.X > piData.DistanceMax.D.X ||
                   piData.Distance.D.Y > piData.DistanceMax.D.Y ||
                   piData.Distance.D.Z > piData.DistanceMax.D.Z)
               {
                  // Make max range within min range.
                  var max = new Float3
                            {
                               X = Math.Min(piData.Distance.D.X, piData.DistanceMax.D.X),
                               Y = Math.Min(piData.Distance.D.Y, piData.DistanceMax.D.Y),
                               Z = Math.Min(piData.Distance.D.Z, piData.DistanceMax.D.Z)
                            };

                  // Loosing the rotation part of the distance matrix.
                  var distance = Matrix34.BuildOrthonormal(max);
                  // Uses the per-axis minimum, so only the axes that exceeded the new max are
                  // lowered. For example, min D (5,1,1) with a new max D (3,2,2) gives min D
                  // (3,1,1).
                  distance.D = max;

                  // Replacing Distance here makes the min fit inside the new max before the data
                  // is pushed.
                  piData.Distance = distance;
               }

               _uiChanger.ChangeProperty(DataModel, "PatternData", piData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(PatternDistanceMax));
         }
      }

      /// <summary>
      /// Gets or sets a pattern's rotation degrees offset.
      /// </summary>
      public override Float3 PatternRotation
      {
         get
         {
            var pattern = PatternData;
            if (pattern == null)
            {
               return new Float3();
            }

            // Only the rotation part of the decomposed matrix is used. Each component is turned
            // from radians to degrees by multiplying by 180/π, so 0.5π gives 90.
            Matrix34.Decompose(pattern.Rotation, out _, out _, out var resultRotation);

            return resultRotation * new Float3(180 / Math.PI, 180 / Math.PI, 180 / Math.PI);
         }

         set
         {
            // The existing translation and scale of Rotation are kept. Only the rotation part is
            // replaced by the degree value turned back to radians, and the matrix is then
            // recomposed.
            Matrix34.Decompose(PatternData.Rotation, out var resultTranslation, out var resultScale, out var resultRotation);

            resultRotation = value / new Float3(180 / Math.PI, 180 / Math.PI, 180 / Math.PI);
            var newRotation = Matrix34.Compose(resultTranslation, resultScale, resultRotation);

            using (_uiChanger.BeginCompositeCommand())
            {
               var piData = (ScatterPatternData)PatternData.Clone();
               piData.Rotation = newRotation;

               // Store as radians
               var maxRotation = PatternRotationMax / new Float3(180 / Math.PI, 180 / Math.PI, 180 / Math.PI);
               // Both sides are compared in radians. PatternRotationMax still reads the old data
               // here, because piData has not been pushed yet.
               if (resultRotation.X > maxRotation.X ||
                   resultRotation.Y > maxRotation.Y ||
                   resultRotation.Z > maxRotation.Z)
               {
                  // Decomposing RotationMax keeps its translation and scale when the raised max is
                  // recomposed below.
                  Matrix34.Decompose(piData.RotationMax,
                    out var mintranslation, out var minscale, out var minrotation);

                  // Starts from the current max in radians and raises only the axes the new min
                  // exceeds. For example, new X of 1.2 against max X of 1.0 gives X of 1.2, and Y
                  // and Z keep their max values.
                  var temp = new Float3(maxRotation);

                  if (resultRotation.X > maxRotation.X)
                     temp.X = resultRotation.X;
                  if (resultRotation.Y > maxRotation.Y)
                     temp.Y = resultRotation.Y;
                  if (resultRotation.Z > maxRotation.Z)
                     temp.Z = resultRotation.Z;

                  var resizeRot = Matrix34.Compose(mintranslation, minscale, temp);
                  // The new min and any raised max are applied together in this clone.
                  piData.RotationMax = resizeRot;
               }

               _uiChanger.ChangeProperty(DataModel, "PatternData", piData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(PatternRotation));
         }
      }

      /// <summary>
      /// Gets or sets a pattern's max bounds of the rotation degrees offset.
      /// </summary>
      public Float3 PatternRotationMax
      {
         get
         {
            var pattern = PatternData;
            if (pattern == null)
            {
               return new Float3();
            }

            Matrix34.Decompose(pattern.RotationMax, out _, out _, out var resultRotation);

            return resultRotation * new Float3(180 / Math.PI, 180 / Math.PI, 180 / Math.PI);
         }

         set
         {
            // This mirrors the PatternRotation setter. The translation and scale of RotationMax
            // are kept and only its rotation is replaced.
            Matrix34.Decompose(PatternData.RotationMax, out var resultTranslation, out var resultScale, out var resultRotation);

            resultRotation = value / new Float3(180 / Math.PI, 180 / Math.PI, 180 / Math.PI);
            var newRotation = Matrix34.Compose(resultTranslation, resultScale, resultRotation);

            using (_uiChanger.BeginCompositeCommand())
            {
               var piData = (ScatterPatternData)PatternData.Clone();
               piData.RotationMax = newRotation;

               // PatternRotation is the current min in degrees, read from the data before this
               // change, and is turned to radians for the comparison.
               var minRotation = PatternRotation / new Float3(180 / Math.PI, 180 / Math.PI, 180 / Math.PI);
               if (resultRotation.X < minRotation.X ||
                   resultRotation.Y < minRotation.Y ||
                   resultRotation.Z < minRotation.Z)
               {
                  // Decomposing Rotation keeps its translation and scale when the lowered min is
                  // recomposed below.
                  Matrix34.Decompose(piData.Rotation,
                    out var mintranslation, out var minscale, out var minrotation);

                  // Starts from the current min and lowers only the axes where the new max is
                  // smaller, so min ≤ max holds per axis.
                  var temp = new Float3(minRotation);

                  if (resultRotation.X < minRotation.X)
                     temp.X = resultRotation.X;
                  if (resultRotation.Y < minRotation.Y)
                     temp.Y = resultRotation.Y;
                  if (resultRotation.Z < minRotation.Z)
                     temp.Z = resultRotation.Z;

                  var resizeRot = Matrix34.Compose(mintranslation, minscale, temp);
                  piData.Rotation = resizeRot;
               }

               _uiChanger.ChangeProperty(DataModel, "PatternData", piData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(PatternRotationMax));
         }
      }

      /// <summary>
      /// Gets or sets the scale offset pattern of an instance.
      /// </summary>
      public override Float3 PatternScale
      {
         get
         {
            var pattern = PatternData;
            if (pattern == null)
            {
               return new Float3();
            }

            // Each axis scale is the length of a basis column, so it is never negative. For
            // example, column A of (0,3,4) gives X = 5.
            return new Float3()
                   {
                      X = pattern.Scale.A.Magnitude(),
                      Y = pattern.Scale.B.Magnitude(),
                      Z = pattern.Scale.C.Magnitude()
                   };
         }

         set
         {
            // Each component keeps its sign but gets a magnitude of at least 0.001. Math.Sign(0)
            // is 0, so zero becomes +0.001, and -0.0002 becomes -0.001.
            value = new Float3(
               Math.Sign(value.X) >= 0 ? Math.Max(Math.Abs(value.X), 0.001) : -Math.Max(Math.Abs(value.X), 0.001),
               Math.Sign(value.Y) >= 0 ? Math.Max(Math.Abs(value.Y), 0.001) : -Math.Max(Math.Abs(value.Y), 0.001),
               Math.Sign(value.Z) >= 0 ? Math.Max(Math.Abs(value.Z), 0.001) : -Math.Max(Math.Abs(value.Z), 0.001));

            // Applies the per-axis ratio of requested to current scale on top of the existing
            // matrix, which keeps any rotation in it. For example, current 2 and requested 3 gives
            // a factor of 1.5. A negative request gives a negative factor.
            var newScale = Matrix34.Scale(value / PatternScale) * PatternData.Scale;

            using (_uiChanger.BeginCompositeCommand())
            {
               var piData = (ScatterPatternData)PatternData.Clone();
               piData.Scale = newScale;

               // Also need to consider the upper limit
               var maxScaleTmp = new Float3(PatternScaleMax);
               // Compares against the signed requested values before anything is pushed.
               if ((value.X > maxScaleTmp.X) ||
                   (value.Y > maxScaleTmp.Y) ||
                   (value.Z > maxScaleTmp.Z))
               {
                  // Raise the upper bound to the new value
                  if (value.X > maxScaleTmp.X)
                  {
                     maxScaleTmp.X = value.X;
                  }

                  if (value.Y > maxScaleTmp.Y)
                  {
                     maxScaleTmp.Y = value.Y;
                  }

                  if (value.Z > maxScaleTmp.Z)
                  {
                     maxScaleTmp.Z = value.Z;
                  }

                  // Generate a scale matrix to scale up to the required level
                  var rscale = maxScaleTmp / PatternScaleMax;

                  // Scales the clone's existing ScaleMax, so its other content is kept.
                  var maxNewScale = Matrix34.Scale(rscale) * piData.ScaleMax;
                  piData.ScaleMax = maxNewScale;
               }

               _uiChanger.ChangeProperty(DataModel, "PatternData", piData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(PatternScale));
         }
      }

      /// <summary>
      /// Gets or sets maximum bounds of the scale offset pattern of an instance.
      /// </summary>
      public Float3 PatternScaleMax
      {
         get
         {
            var pattern = PatternData;
            if (pattern == null)
            {
               return new Float3();
            }

            return new Float3()
                   {
                      X = pattern.ScaleMax.A.Magnitude(),
                      Y = pattern.ScaleMax.B.Magnitude(),
                      Z = pattern.ScaleMax.C.Magnitude()
                   };
         }

         set
         {
            // Same sign-preserving clamp to a magnitude of at least 0.001 as PatternScale.
            value = new Float3(
               Math.Sign(value.X) >= 0 ? Math.Max(Math.Abs(value.X), 0.001) : -Math.Max(Math.Abs(value.X), 0.001),
               Math.Sign(value.Y) >= 0 ? Math.Max(Math.Abs(value.Y), 0.001) : -Math.Max(Math.Abs(value.Y), 0.001),
               Math.Sign(value.Z) >= 0 ? Math.Max(Math.Abs(value.Z), 0.001) : -Math.Max(Math.Abs(value.Z), 0.001));

            // Like PatternScale, the ratio of new to current max is applied to the existing
            // ScaleMax matrix.
            var newScale = Matrix34.Scale(value / PatternScaleMax) * PatternData.ScaleMax;

            using (_uiChanger.BeginCompositeCommand())
            {
               var piData = (ScatterPatternData)PatternData.Clone();
               piData.ScaleMax = newScale;

               // Copies the current min so that only the axes above the new max are lowered.
               var minScaleTmp = new Float3(PatternScale);
               if ((value.X < minScaleTmp.X) ||
                   (value.Y < minScaleTmp.Y) ||
                   (value.Z < minScaleTmp.Z))
               {
                  // Currently clamp down to the upper bound
                  if (value.X < minScaleTmp.X)
                  {
                     minScaleTmp.X = value.X;
                  }

                  if (value.Y < minScaleTmp.Y)
                  {
                     minScaleTmp.Y = value.Y;
                  }

                  if (value.Z < minScaleTmp.Z)
                  {
                     minScaleTmp.Z = value.Z;
                  }

                  // Generate a scale matrix to scale down to the required level
                  var rscale = minScaleTmp / PatternScale;

                  // Scales the clone's existing Scale matrix, so its other content is kept.
                  var minNewScale = Matrix34.Scale(rscale) * piData.Scale;
                  piData.Scale = minNewScale;
               }

               _uiChanger.ChangeProperty(DataModel, "PatternData", piData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(PatternScaleMax));
         }
      }

      /// <summary>
      /// Gets or sets the scale offset pattern of an instance as an overall model scale factor.
      /// Calls <see cref="PatternScale" />.
      /// </summary>
      public override double PatternOverallScale
      {
         get
         {
            // Derived from the per-axis magnitudes of PatternScale.
            var scale = PatternScale;
            if (PatternUniformScale)
            {
               // In uniform mode only X counts as the overall factor.
               return Math.Abs(scale.X);
            }

            // Otherwise this is the mean of the absolute axis scales. For example, (1,2,3) gives
            // 2.
            return (Math.Abs(scale.X) + Math.Abs(scale.Y) + Math.Abs(scale.Z)) / 3;
         }

         set
         {
            // Clamping before the division keeps the factor positive.
            value = Math.Max(value, 0.001);

            var currentScale = PatternScale;
            // When this is near 0.001 or larger, it is the divisor for the ratio below.
            var currentOverallScale = PatternOverallScale;

            Float3 newScale;
            if (PatternUniformScale)
            {
               // In uniform mode only X is rescaled, and Y and Z are passed through unchanged.
               newScale = new Float3(currentScale.X * value / currentOverallScale, currentScale.Y, currentScale.Z);
            }
            else
            {
               // For example, current (1,2,3) has an overall scale of 2, so a value of 4 gives
               // (2,4,6).
               newScale = new Float3(
                  currentScale.X * value / currentOverallScale,
                  currentScale.Y * value / currentOverallScale,
                  currentScale.Z * value / currentOverallScale);
            }

            // Epsilon comes from the base class. A change within it sets nothing and raises no
            // notification.
            if (Float3.Matches(PatternScale, newScale, Epsilon))
            {
               return;
            }

            // The PatternScale setter does the clamping, the raising of the max, the composite
            // command and the notification.
            PatternScale = newScale;
         }
      }

      /// <summary>
      /// Gets or sets the maximum bounds of the scale offset pattern of an instance as an overall
      /// model scale factor.
      /// Calls <see cref="PatternScaleMax" />.
      /// </summary>
      public double PatternOverallScaleMax
      {
         get
         {
            // Same derivation as PatternOverallScale, but from the max bounds.
            var scale = PatternScaleMax;
            if (PatternUniformScale)
            {
               return Math.Abs(scale.X);
            }

            return (Math.Abs(scale.X) + Math.Abs(scale.Y) + Math.Abs(scale.Z)) / 3;
         }

         set
         {
            value = Math.Max(value, 0.001);

            var currentScaleMax = PatternScaleMax;
            var currentOverallScaleMax = PatternOverallScaleMax;

            Float3 newScale;
            if (PatternUniformScale)
            {
               // As in PatternOverallScale, uniform mode rescales only X.
               newScale = new Float3(currentScaleMax.X * value / currentOverallScaleMax, currentScaleMax.Y, currentScaleMax.Z);
            }
            else
            {
               newScale = new Float3(
                  currentScaleMax.X * value / currentOverallScaleMax,
                  currentScaleMax.Y * value / currentOverallScaleMax,
                  currentScaleMax.Z * value / currentOverallScaleMax);
            }

            // A change within Epsilon leaves the max untouched.
            if (Float3.Matches(PatternScaleMax, newScale, Epsilon))
            {
               return;
            }

            // The PatternScaleMax setter lowers the min if needed and pushes the change.
            PatternScaleMax = newScale;
         }
      }

      /// <summary>
      /// Gets the command to randomize this pattern's random number seed.
      /// </summary>
      public ICommand RandomizePatternCommand =>
         _randomizePatternCommand ?? (_randomizePatternCommand = new RelayCommand(_ => { ApplyFormation(); }));

      /// <summary>
      /// Resets the spacings and distances model UI when a pattern model property changes.
      /// </summary>
      /// <param name="sender"> The sender. </param>
      /// <param name="e"> Property changed args. </param>
      protected override void PatternInstanceDmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // Calls from another thread are posted to the dispatcher with the same sender and
         // arguments. The handler then runs again later on the dispatcher thread and returns here.
         if (!Dispatcher.CheckAccess())
         {
            Dispatcher.BeginInvoke(new System.ComponentModel.PropertyChangedEventHandler(PatternInstanceDmPropertyChanged), sender, e);
            return;
         }

         // When PatternDataTypeChanged is true, nothing is raised and the base handler is not
         // called.
         if (PatternDataTypeChanged())
         {
            return;
         }

         // On a PatternData change, this raises each property declared only in this class and not
         // overridden from the base.
         if (e.PropertyName.Equals(nameof(DataModel.PatternData)))
         {
            RaisePropertyChanged(nameof(PatternDistanceMax));
            RaisePropertyChanged(nameof(PatternRotationMax));
            RaisePropertyChanged(nameof(PatternScaleMax));
            RaisePropertyChanged(nameof(PatternUniformScale));
            RaisePropertyChanged(nameof(PatternOverallScaleMax));
         }

         // Passes this view model as the sender instead of the original sender.
         base.PatternInstanceDmPropertyChanged(this, e);
      }
   }
}
