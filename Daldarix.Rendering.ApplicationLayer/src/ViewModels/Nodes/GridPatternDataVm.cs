namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
   using Daldarix.Common.DataModel.DataModels;
   using Daldarix.Common.DataModel.Manipulate;
   using Daldarix.Common.DataModel.Manage;
   using Daldarix.Common.DataModel.ViewModels;
   using Daldarix.Common.Interfaces.System;
   using Daldarix.Common.Project.Base;

   using Daldarix.LorbeTra.Manipulate.Interfaces;

   /// <summary>
   /// View model to <see cref="GridPatternData" /> which is stepped differently depending on
   /// the pattern model settings.
   /// </summary>
   public class GridPatternDataVm : ARelativePatternDataVm<GridPatternData>
                                  , IGridPatternDataVm
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="GridPatternDataVm" /> class.
      /// </summary>
      /// <param name="uiChanger"> The UI changer. </param>
      /// <param name="formationManager"> The formation manager. </param>
      /// <param name="productSettings"> The product settings. </param>
      public GridPatternDataVm(IUiChanger uiChanger, IFormationManager formationManager, IComposerProductSettings productSettings)
         : base(uiChanger, formationManager, productSettings)
      {
      }
   }
}
