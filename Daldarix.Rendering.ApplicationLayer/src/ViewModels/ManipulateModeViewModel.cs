/*
 * Pairs a display name with a manipulate mode value, with no logic and no change notifications.
 */
using System.Reflection;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
   [Obfuscation(Exclude = true)]
   public class ManipulateModeViewModel : IManipulateModeViewModel
   {
      public string Name { get; set; }
      public ManipulateModes Mode { get; set; }
   }
}
