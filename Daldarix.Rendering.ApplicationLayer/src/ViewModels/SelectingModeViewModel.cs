/*
 * Pairs a display name with a selecting mode and a flag saying whether that mode also allows
 * manipulation, with no logic.
 */
using System.Reflection;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
   [Obfuscation(Exclude = true)]
   public class SelectingModeViewModel : ISelectingModeViewModel
   {
      public string Name { get; set; }
      public SelectingModes Mode { get; set; }
      public bool AllowsManipulate { get; set; }
   }
}
