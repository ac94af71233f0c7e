/*
 * Scaling modes for the render output view, each carrying its display string. Thumbnail sizing
 * treats ActualSize as the full render resolution and fits every other mode to the view height.
 */
using System.Reflection;
using System.Windows;
using Daldarix.Common.Base;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public enum ScalingModes
    {
        [Common.Base.Attributes.DisplayString("Actual Size")] ActualSize,

        [Common.Base.Attributes.DisplayString("Fit To Window")]
        FitToWindow,

        [Common.Base.Attributes.DisplayString("Variable Size")]
        Variable
    }

}
