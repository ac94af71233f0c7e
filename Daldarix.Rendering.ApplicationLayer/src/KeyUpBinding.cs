/*
 * Runs a command when a key is released in the application's main window, while still acting as a
 * WPF input binding. Setting Key attaches a key-up handler to the main window that executes
 * Command. The Key and Modifiers dependency properties and the inherited Gesture are kept in step
 * by two sync methods. Those methods share the _settingGesture flag, so an update from one side
 * does not bounce back from the other.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class KeyUpBinding : InputBinding
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(Key), typeof(KeyUpBinding),
                                        new PropertyMetadata(Key.None, KeyChanged));

        public Key Key
        {
            get => (Key)GetValue(KeyProperty);
            set => SetValue(KeyProperty, value);
        }

        /// <summary>
        /// Attaches a new handler on each Key change, and attaches nothing if there is no main
        /// window yet. The handler reads keybinding.Key when the event fires, so it compares
        /// against the current key, not the key set at attach time.
        /// </summary>
        private static void KeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var keybinding = d as KeyUpBinding;

            UIElement element = Application.Current.MainWindow;
            if (element != null)
            {
                // Modifiers are not compared here, and Execute always receives a null parameter.
                KeyEventHandler action = (s, ku) =>
                {
                    if (keybinding.Command is not null && ku.Key == keybinding.Key && ku.IsUp)
                        keybinding.Command.Execute(null);
                };

                Keyboard.AddKeyUpHandler(element, (KeyEventHandler)action);
            }
        }

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(KeyUpBinding),
                                        new PropertyMetadata((PropertyChangedCallback)null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public static readonly DependencyProperty ModifiersProperty =
            DependencyProperty.Register("Modifiers", typeof(ModifierKeys),
                                        typeof(KeyUpBinding),
                                        new UIPropertyMetadata(ModifierKeys.None, OnModifiersPropertyChanged));

        public ModifierKeys Modifiers
        {
            get => (ModifierKeys)GetValue(ModifiersProperty);
            set => SetValue(ModifiersProperty, value);
        }

        private static void OnModifiersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var keyBinding = (KeyUpBinding)d;
            keyBinding.SynchronizeGestureFromProperties(keyBinding.Key, (ModifierKeys)e.NewValue);
        }

        /// <summary>
        /// A re-entrancy flag: while one sync direction is writing, the other returns without
        /// writing back.
        /// </summary>
        private bool _settingGesture;
        /// <summary>
        /// For example, setting Modifiers to Control builds a KeyGesture from the current Key plus
        /// Control. The Gesture setter then calls SynchronizePropertiesFromGesture, which is
        /// skipped because this flag is set. KeyGesture throws for some pairs, such as a letter key
        /// with no modifier.
        /// </summary>
        private void SynchronizeGestureFromProperties(Key key, ModifierKeys modifiers)
        {
            if (!_settingGesture)
            {
                _settingGesture = true;
                try { Gesture = new KeyGesture(key, modifiers); }
                finally { _settingGesture = false; }
            }
        }
        /// <summary>
        /// Only a KeyGesture is accepted; any other gesture throws ArgumentException before the
        /// base value changes.
        /// </summary>
        public override InputGesture Gesture
        {
            get => base.Gesture as KeyGesture;

            set
            {
                if (value is KeyGesture keyGesture)
                {
                    base.Gesture = value;
                    SynchronizePropertiesFromGesture(keyGesture);
                }
                else
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Writing Key here still fires KeyChanged, so a gesture set from outside also attaches a
        /// key-up handler. The Modifiers callback is skipped by the flag.
        /// </summary>
        private void SynchronizePropertiesFromGesture(KeyGesture keyGesture)
        {
            if (!_settingGesture)
            {
                _settingGesture = true;
                try
                {
                    Key       = keyGesture.Key;
                    Modifiers = keyGesture.Modifiers;
                }
                finally { _settingGesture = false; }
            }
        }
    }
}
