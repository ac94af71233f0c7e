namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
   using System;
   using System.Windows.Threading;

   using Daldarix.Common.Base.Maths;
   using Daldarix.Common.Base.Types;
   using Daldarix.Common.DataModel.DataModels;
   using Daldarix.Common.DataModel.Manipulate;
   using Daldarix.Common.DataModel.Manage;
   using Daldarix.Common.DataModel.ViewModels;
   using Daldarix.Common.Interfaces.System;
   using Daldarix.Common.Project.Base;
   using Daldarix.LorbeTra.Manipulate.Interfaces;

   /// <summary>
   /// View model to <see cref="CirclePatternData" /> which is stepped differently depending on
   /// the pattern model settings.
   /// </summary>
   public class CirclePatternDataVm : ARelativePatternDataVm<CirclePatternData>
                                    , ICirclePatternDataVm
   {
      private readonly IUiChanger _uiChanger;

      /// <summary>
      /// Initializes a new instance of the <see cref="CirclePatternDataVm" /> class.
      /// </summary>
      /// <param name="uiChanger"> The UI changer. </param>
      /// <param name="formationManager"> The formation manager. </param>
      /// <param name="productSettings"> The product settings. </param>
      public CirclePatternDataVm(IUiChanger uiChanger, IFormationManager formationManager, IComposerProductSettings productSettings)
         : base(uiChanger, formationManager, productSettings)
      {
         _uiChanger = uiChanger;
      }

      /// <summary>
      /// Gets or sets a circle pattern's radius.  Is stepped depending on <see cref="Degrees" />.
      /// </summary>
      public double Radius
      {
         get
         {
            if (PatternData == null)
            {
               return 0;
            }

            // Spacing between instances in radians: a full circle divides the arc by the count
            // because the last instance would land on the first, an open arc divides by the gaps
            // between instances. E.g. 4 instances over 360 degrees step 90 degrees, over 180
            // degrees step 60 degrees.
            float step;
            if (MathHelpers.IsWithinEpsilon(Degrees, 360, 0.0001f))
            {
               step = PatternData.MaxRadians / DataModel.ModelCount.X;
            }
            else
            {
               step = (DataModel.ModelCount.X > 1) ? PatternData.MaxRadians / (DataModel.ModelCount.X - 1) : PatternData.MaxRadians;
            }

            // Radius is the stored chord distance over the angular step. A step of zero, from a
            // zero arc or a zero count, gives infinity or NaN here.
            return PatternData.Distance.D.Magnitude() / step;
         }

         set
         {
            // Skipping near-equal values keeps a redundant undo step and formation rebuild from
            // being recorded when the UI writes back the value it just read.
            if (MathHelpers.IsWithinEpsilon(Radius, value, 0.0001f))
            {
               return;
            }

            // The distance change and the rebuilt formation are grouped so one undo reverts both.
            using (_uiChanger.BeginCompositeCommand())
            {
               float step;
               if (MathHelpers.IsWithinEpsilon(Degrees, 360, 0.0001f))
               {
                  step = PatternData.MaxRadians / DataModel.ModelCount.X;
               }
               else
               {
                  step = (DataModel.ModelCount.X > 1) ? PatternData.MaxRadians / (DataModel.ModelCount.X - 1) : PatternData.MaxRadians;
               }

               // Step is set in the pattern instance model so don't directly update the pattern data model.
               var toData = (CirclePatternData)PatternData.Clone();
               var toDistance = toData.Distance;
               // The direction of the distance stays along axis A and only its length changes, to
               // step times radius.
               toDistance.D = toDistance.A.Scale((float)(step * value));
               toData.Distance = toDistance;
               // Changing the data model through the changer, not by assigning it, is what records
               // the step for undo.
               _uiChanger.ChangeProperty(DataModel, "PatternData", toData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(Radius));
         }
      }

      /// <summary>
      /// Gets or sets the circle pattern's maximum arc length of the circle in degrees.
      /// </summary>
      public double Degrees
      {
         get => MathHelpers.RadiansToDegrees(PatternData?.MaxRadians ?? 0f);

         set
         {
            if (MathHelpers.IsWithinEpsilon(Degrees, value, 0.0001f))
            {
               return;
            }

            using (_uiChanger.BeginCompositeCommand())
            {
               var patternData = (CirclePatternData)PatternData.Clone();
               patternData.MaxRadians = MathHelpers.DegreesToRadians((float)value);

               // The step comes from the new arc, not the stored one, so the radius read from the
               // old arc is kept while the spacing is rescaled.
               float step;
               if (MathHelpers.IsWithinEpsilon(value, 360, double.Epsilon))
               {
                  step = patternData.MaxRadians / DataModel.ModelCount.X;
               }
               else
               {
                  step = (DataModel.ModelCount.X > 1) ? patternData.MaxRadians / (DataModel.ModelCount.X - 1) : patternData.MaxRadians;
               }

               // Radius still reads the old arc here because the cloned data is not yet assigned,
               // so the circle keeps its size as the arc changes.
               var distance = (float)(Radius * step);

               var patternDistance = patternData.Distance;
               patternDistance.D = patternData.Distance.A.Scale(distance);
               patternData.Distance = patternDistance;
               _uiChanger.ChangeProperty(DataModel, "PatternData", patternData);

               ApplyFormation();
            }

            RaiseThisPropertyChanged(nameof(Degrees));
         }
      }

      /// <summary>
      /// Resets the spacings and distances model UI when a pattern model property changes.
      /// </summary>
      /// <param name="sender"> The sender. </param>
      /// <param name="e"> Property changed args. </param>
      protected override void PatternInstanceDmPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         // A switch to another pattern type leaves this view model stale, so no properties are
         // raised for it.
         if (PatternDataTypeChanged())
         {
            return;
         }

         if (e.PropertyName.Equals(nameof(DataModel.PatternData)))
         {
            // Both values derive from the pattern data, so either may change whenever it is
            // replaced.
            RaisePropertyChanged(nameof(Degrees));
            RaisePropertyChanged(nameof(Radius));
         }

         base.PatternInstanceDmPropertyChanged(this, e);
      }
   }
}
