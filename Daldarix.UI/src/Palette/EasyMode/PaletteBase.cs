/*
 * Shared behaviour for easy-mode palettes. A derived panel calls Construct with its content grid
 * and settings name, which hooks the key, mouse and fade-timer handlers and ties the control's
 * size to the grid. OnLoaded adds a resize adorner and restores the position and size from a
 * user-settings string, and title-bar drags move the same TranslateTransform. The panel fades to
 * low opacity a delay after the pointer leaves and returns to full opacity when the pointer comes
 * back. Closing sets a boolean property on the DataContext when one is named; otherwise the
 * control collapses itself.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.UI.Palette.EasyMode
{
    public class PaletteBase : UserControl
    {
        private Grid grid;
        private string settingsName;
        protected string VisibilityPropertyName { get; set; }
        protected bool InvertCanvasHoriz { get; set; }
        protected HandleKeysDelegate HandleKeys { get; set; }
        /// <summary>
        /// A single transform is used by both OnLoaded and TitleBar_OnDragDelta, so drags continue
        /// from the restored position.
        /// </summary>
        private readonly TranslateTransform showTransform = new TranslateTransform();
        protected void Construct(Grid grid, string libraryPropertyName, string settingsName)
        {
            this.grid = grid;
            this.settingsName = settingsName;

            PreviewKeyDown += OnKeyDown;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;

            timer.Interval = Timing.FadeDelay;
            timer.IsEnabled = false;
            timer.Tick += FadeOut;

            // Width and Height track the grid's ActualWidth and ActualHeight, so any change to the
            // grid's size also resizes the palette.
            SetBinding(WidthProperty, new Binding { Source = grid, Path = new PropertyPath("ActualWidth") });
            SetBinding(HeightProperty, new Binding { Source = grid, Path = new PropertyPath("ActualHeight") });
        }
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If there is no adorner layer above the grid, no adorner is added and no settings are
            // restored.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(grid);
            if (layer == null)
                return;

            var adorner = new ResizeAdorner(grid)
            {
                CtrlMaxWidth = 1024, 
                CtrlMaxHeight = 1024
            };
            layer.Add(adorner);

            if (string.IsNullOrEmpty(settingsName))
                return;

            if (DataContext == null)
            {
                throw new InvalidOperationException("Could not load user setting \"" + settingsName + "\": Palette DataContext is null!");
            }

            // The DataContext must expose a public GetUserSettings method. It is looked up by
            // reflection, so if it is missing the call fails at run time rather than at compile
            // time.
            var userSettings = (IUserSettings)DataContext.GetType().GetMethod("GetUserSettings").Invoke(DataContext, null);
            if (userSettings == null)
            {
                throw new InvalidOperationException("Could not load user setting \"" + settingsName + "\": Could not get UserSettings from DataContext!");
            }

            // The setting named by settingsName must be a string of at least four
            // whitespace-separated integers, read as x, y, width and height. For example, "100 50
            // 300 400" shifts the palette 100 right and 50 down and sizes the grid to 300 by 400.
            var coordinatesAndDimensions = ((string)userSettings.GetType()
                .GetProperty(settingsName)
                .GetGetMethod()
                .Invoke(userSettings, null))
                .Split()
                .Select(int.Parse)
                .ToArray();

            var x = coordinatesAndDimensions[0];
            var y = coordinatesAndDimensions[1];
            var w = coordinatesAndDimensions[2];
            var h = coordinatesAndDimensions[3];;
            
            showTransform.X = x;
            showTransform.Y = y;
            grid.Width = w;
            grid.Height = h;
            RenderTransform = showTransform;
        }
        void OnKeyDown(object sender, KeyEventArgs keyEventArgs)
        {
            // A derived panel's HandleKeys sees the key first, and returning true skips the Escape
            // handling below.
            if (HandleKeys != null && HandleKeys(keyEventArgs))
            {
                return;
            }

            if (!keyEventArgs.IsDown || keyEventArgs.Key != Key.Escape)
            {
                return;
            }

            Close();
            keyEventArgs.Handled = true;
        }
        protected void Close()
        {
            object dataContext = DataContext;
            // Without a DataContext or a property name, the palette hides itself directly.
            if (dataContext == null || string.IsNullOrEmpty(VisibilityPropertyName))
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            PropertyInfo property = dataContext.GetType().GetProperty(VisibilityPropertyName);
            if (property == null)
            {
                Visibility = Visibility.Collapsed;
                return;
            }

            // Otherwise false is written to the named DataContext property, and Visibility itself
            // is not changed here.
            property.GetSetMethod().Invoke(dataContext, new object[] { false });
        }
        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            StopFadeTimer();
            // Each leave restarts the countdown, so FadeOut runs only after Timing.FadeDelay
            // passes without the pointer returning.
            timer.Start();
            e.Handled = true;
        }
        void OnMouseEnter(object sender, MouseEventArgs e)
        {
            StopFadeTimer();
            // Starting From the current Opacity means that entering in the middle of a fade
            // reverses smoothly instead of jumping.
            BeginAnimation(OpacityProperty, new DoubleAnimation { From = Opacity, To = 1, Duration = new Duration(TimeSpan.FromSeconds(.3)) });
            e.Handled = true;
        }
        void StopFadeTimer()
        {
            timer.Stop();
            timer.IsEnabled = false;
        }
        void FadeOut(object sender, EventArgs e)
        {
            // Disabling the timer on its first tick means each leave produces a single fade to
            // 0.3.
            timer.IsEnabled = false;
            BeginAnimation(OpacityProperty, new DoubleAnimation { From = Opacity, To = .3, Duration = new Duration(TimeSpan.FromSeconds(.7)) });
        }
        protected void TitleBar_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Deltas add up on the shared transform, so the panel moves by the total drag distance
            // from where it was placed.
            showTransform.X += e.HorizontalChange;
            showTransform.Y += e.VerticalChange;

            RenderTransform = showTransform;
        }
        readonly DispatcherTimer timer = new DispatcherTimer();
        public delegate bool HandleKeysDelegate(KeyEventArgs e);
        /// <summary>
        /// Searches the visual tree depth-first for a T, matched by Name when childName is given
        /// and otherwise the first T found. Only children that are not T are descended into, and
        /// null is returned when nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                var childType = child as T;
                if (childType == null)
                {
                    foundChild = FindChild<T>(child, childName);

                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
        protected virtual void CloseClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
        protected void TakeDoubleClick(object sender, RoutedEventArgs e)
        {
        }
    }
}
