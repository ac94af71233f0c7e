using System.Reflection;
using System.Windows.Input;

namespace Daldarix.UI.Commands
{
    /// <summary>
    /// TurntablePresentation related commands
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public static class TurntablePresentationCommands
    {
        /// <summary>
        /// Toggle turntable for the selected models
        /// </summary>
        public static readonly RoutedCommand ToggleTurntableForSelectedModels = new RoutedUICommand("ToggleTurntableForSelectedModels", "ToggleTurntableForSelectedModels", typeof(TurntablePresentationCommands));

        /// <summary>
        /// Toggle turntable play/pause
        /// </summary>
        public static readonly RoutedCommand ToggleTurntablePlayPause = new RoutedUICommand("ToggleTurntablePlayPause", "ToggleTurntablePlayPause", typeof(TurntablePresentationCommands),
            new InputGestureCollection { new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift) });

        /// <summary>
        /// Toggle turntable acceleration
        /// </summary>
        public static readonly RoutedCommand AccelerateTurntable = new RoutedUICommand("AccelerateTurntable", "AccelerateTurntable", typeof(TurntablePresentationCommands),
            new InputGestureCollection { new KeyGesture(Key.OemPeriod, ModifierKeys.Control) });

        /// <summary>
        /// Toggle turntable deceleration
        /// </summary>
        public static readonly RoutedCommand DecelerateTurntable = new RoutedUICommand("DecelerateTurntable", "DecelerateTurntable", typeof(TurntablePresentationCommands),
            new InputGestureCollection { new KeyGesture(Key.OemComma, ModifierKeys.Control) });

        /// <summary>
        /// Toggle turntable reverse
        /// </summary>
        public static readonly RoutedCommand ReverseTurntable = new RoutedUICommand("ReverseTurntable", "ReverseTurntable", typeof(TurntablePresentationCommands),
            new InputGestureCollection { new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Alt) });

        /// <summary>
        /// Reset turntable to default state
        /// </summary>
        public static readonly RoutedCommand ResetTurntable = new RoutedUICommand("ResetTurntable", "ResetTurntable", typeof(TurntablePresentationCommands), 
            new InputGestureCollection { new KeyGesture(Key.R, ModifierKeys.Shift | ModifierKeys.Control) });

        /// <summary>
        /// Create a new turntable
        /// </summary>
        public static readonly RoutedCommand AddTurntable = new RoutedUICommand("AddTurntable", "AddTurntable", typeof(TurntablePresentationCommands));

        /// <summary>
        /// Remove a turntable
        /// </summary>
        public static readonly RoutedCommand RemoveTurntable = new RoutedUICommand("RemoveTurntable", "RemoveTurntable", typeof(TurntablePresentationCommands));
    }
}
