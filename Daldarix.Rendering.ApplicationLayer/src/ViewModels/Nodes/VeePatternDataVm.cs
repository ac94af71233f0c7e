namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
   using System;
   using System.Windows.Threading;

   using Daldarix.Common.Base.Maths;
   using Daldarix.Common.DataModel.DataModels;
   using Daldarix.Common.DataModel.Manipulate;
   using Daldarix.Common.DataModel.Manage;
   using Daldarix.Common.DataModel.ViewModels;
   using Daldarix.Common.Interfaces.System;
   using Daldarix.Common.Project.Base;

   using Daldarix.LorbeTra.Manipulate.Interfaces;

   /// <summary>
   /// View model to <see cref="VeePatternData" /> which is stepped differently depending on
   /// the pattern model settings.
   /// </summary>
   public class VeePatternDataVm : ARelativePatternDataVm<VeePatternData>
                                 , IVeePatternDataVm
   {
      private readonly IUiChanger _uiChanger;

      /// <summary>
      /// Initializes a new instance of the <see cref="VeePatternDataVm" /> class.
      /// </summary>
      /// <param name="uiChanger"> Changer UI. </param>
      /// <param name="formationManager"> The formation manager. </param>
      /// <param name="productSettings"> The product settings. </param>
      public VeePatternDataVm(IUiChanger uiChanger, IFormationManager formationManager, IComposerProductSettings productSettings)
         : base(uiChanger, formationManager, productSettings)
      {
         _uiChanger = uiChanger;
      }

      /// <summary>
      /// Gets or sets the maximum arc length of the vee in degrees.
      /// </summary>
      public double Degrees
      {
         get => MathHelpers.RadiansToDegrees(PatternData?.MaxRadians ?? 0f);

         set
         {
            // Unlike the circle, no equality check is made, so writing the same value still
            // records an undo step and rebuilds the formation.
            using (_uiChanger.BeginCompositeCommand())
            {
               // The clone is changed and handed to the changer so the old pattern data stays
               // intact for undo.
               var patternData = (VeePatternData)PatternData.Clone();
               patternData.MaxRadians = MathHelpers.DegreesToRadians((float)value);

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
         // Model changes can arrive off the UI thread; the handler is re-queued on the dispatcher
         // so bindings are raised on the UI thread.
         if (!Dispatcher.CheckAccess())
         {
            Dispatcher.BeginInvoke(new System.ComponentModel.PropertyChangedEventHandler(PatternInstanceDmPropertyChanged), sender, e);
            return;
         }

         // A switch to another pattern type leaves this view model stale, so nothing is raised.
         if (PatternDataTypeChanged())
         {
            return;
         }

         if (e.PropertyName.Equals(nameof(DataModel.PatternData)))
         {
            RaisePropertyChanged(nameof(Degrees));
         }

         base.PatternInstanceDmPropertyChanged(this, e);
      }
   }
}
