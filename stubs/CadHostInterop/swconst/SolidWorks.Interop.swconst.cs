// Stand-in for the CAD host's interop types (swconst): the enumerations the add-ins pass to the host.
namespace SolidWorks.Interop.swconst
{
  using System;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;

  /// <summary>
  /// These values are sent to the host as they are, so each must keep its number.
  /// </summary>
  [Guid("D624F71E-0FA9-485F-868A-C4C15F2DEE96")]
  public enum swAnimationPlayMode_e
  {
    swAnimationPlayModeNormal = 1,
    swAnimationPlayModeLoop = 2,
    swAnimationPlayModeReciprocate = 3
  }
}
