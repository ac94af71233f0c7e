/*
 * Declares the calls a manipulator host forwards. These cover drawing with a strategy, pass and
 * device adapter context, plus commit and cancel. They also cover picking and hover notifications,
 * and mouse, click and key input tied to the IDrawControl it came from.
 */
#region

using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
// ReSharper restore RedundantUsingDirective

#endregion

// ReSharper restore StringLiteralTypo

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IManipulatorManager
    {
        void OnDraw(IProjectDrawingStrategy strategy, IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext);
        void OnCommit();
        void OnCancel();

        bool OnPicked(IPickable picked, IDrawControl drawControl, MouseButtonEventArgs eventArgs);
        /// <summary>
        /// Unlike the other input methods, this takes only the pickable under the mouse, with no
        /// draw control or event args, and returns nothing.
        /// </summary>
        void OnMouseOver(IPickable pickableUnderMouse);
        bool OnMouseDown(IDrawControl drawControl, MouseButtonEventArgs eventArgs);
        bool OnMouseUp(IDrawControl drawControl, MouseButtonEventArgs eventArgs);
        bool OnMouseMove(IDrawControl drawControl, MouseEventArgs eventArgs);
        bool OnMouseWheel(IDrawControl drawControl, MouseWheelEventArgs eventArgs);

        bool OnClick(IDrawControl drawControl, System.EventArgs eventArgs);
        bool OnDoubleClick(IDrawControl drawControl, System.EventArgs eventArgs);
        bool OnKeyDown(IDrawControl drawControl, KeyEventArgs eventArgs);

        /// <summary>
        /// Lets a caller ask, before forwarding input, whether the active manipulator needs
        /// picking.
        /// </summary>
        bool CurrentManipulatorRequiresPicking();
    }
}
