/*
 * Lists three output scaling modes (actual size, fit to window and variable), each tagged with a
 * DisplayString attribute that carries a readable label.
 */
using System.Reflection;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Rendering.ApplicationLayer.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    [Obfuscation(Exclude = true)]
    public enum ScalingModes
    {
        [DisplayString("Actual Size")]
        ActualSize,
        [DisplayString("Fit To Window")]
        FitToWindow,
        [DisplayString("Variable Size")]
        Variable
    }
}
