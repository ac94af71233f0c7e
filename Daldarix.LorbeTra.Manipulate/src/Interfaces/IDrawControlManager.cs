/*
 * Declares a registry of IDrawControl instances with Add, Remove and Contains. One member is
 * current, and SetCurrent chooses it. The registry exposes that current control's view context and
 * project currents, raises a CurrentChanged event, and carries a settable flag for an ongoing
 * async composite command.
 */
#region

using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper restore StringLiteralTypo

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IDrawControlManager
    {
        event System.EventHandler CurrentChanged;

        IEnumerable<IDrawControl> DrawControls { get; }
        IDrawControl Current { get; }
        IViewBaseContext CurrentViewContext { get; }
        IProjectCurrents CurrentProjectCurrents { get; }
        void SetCurrent(IDrawControl drawControl);

        void Add(IDrawControl drawControl);
        void Remove(IDrawControl drawControl);
        bool Contains(IDrawControl drawControl);

        bool OngoingAsyncCompositeCommand { get; set; }
    }
}
