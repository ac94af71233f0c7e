/*
 * A window base class with custom chrome. It wires named template parts for edge resizing, a
 * native system menu on right-click, and title-bar width balancing. A window-procedure hook keeps
 * the maximized size inside the current monitor's work area. The hook is added in
 * SourceInitialized, when the native handle first exists. OnApplyTemplate wires the template
 * parts, and missing parts are skipped without error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Daldarix.Presentation.BasicControls
{
    public class MainWindowBase : WindowBase
    {
        public static readonly DependencyProperty MainMenuProperty = DependencyProperty.Register(nameof(MainMenu), typeof(Menu), typeof(MainWindowBase));
        public static readonly DependencyProperty ProgressControlProperty = DependencyProperty.Register(nameof(ProgressControl), typeof(UserControl), typeof(MainWindowBase));
        public static readonly DependencyProperty ApplicationIconProperty = DependencyProperty.Register(nameof(ApplicationIcon), typeof(ImageSource), typeof(MainWindowBase));
        /// <summary>
        /// Shared by all eight resize areas: set on press and cleared on release, and while it is
        /// false, mouse moves over the areas do nothing.
        /// </summary>
        private bool _resizeInProcess;
        #region Native Methods

        /// <summary>
        /// P/Invoke declarations into user32 for the system menu, message posting and monitor
        /// queries.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

            [DllImport("user32.dll")]
            internal static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

            [DllImport("user32.dll")]
            public static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            internal static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

            /// <summary>
            /// MONITORINFO is a class, so it is passed by reference and filled in place; its cbSize
            /// must be preset.
            /// </summary>
            [DllImport("user32")]
            internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

            [DllImport("User32")]
            internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }

            /// <summary>
            /// Conversions between native integer points and WPF points. Convert.ToInt32 rounds
            /// halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            /// </summary>
            public static implicit operator Point(POINT p)
            {
                return new Point(p.X, p.Y);
            }

            public static implicit operator POINT(Point p)
            {
                return new POINT(Convert.ToInt32(p.X), Convert.ToInt32(p.Y));
            }
        }

        /// <summary>
        /// Field order must match the native MINMAXINFO layout, since the struct is read from and
        /// written back to the message's lParam buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        };

        private const int WM_SYSCOMMAND = 0x112;

        internal const uint SC_SIZE = 0xF000;
        internal const uint SC_MOVE = 0xF010;
        internal const uint SC_MAXIMIZE = 0xF030;
        internal const uint SC_RESTORE = 0xF120;

        internal const uint TPM_LEFTALIGN = 0x0;
        internal const uint TPM_RETURNCMD = 0x0100;
        internal const uint MF_ENABLED = 0x00000000;
        internal const uint MF_GRAYED = 0x00000001;

        internal const int WM_GETMINMAXINFO = 0x0024;

        internal const int MONITOR_DEFAULTTONEAREST = 2;
        #endregion

        public MainWindowBase()
        {
            // The hook cannot be added in the constructor because the native handle does not exist
            // until SourceInitialized.
            SourceInitialized += HandleSourceInitialized;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only Rectangle template parts with these names take part in resizing, and each
            // name's substrings decide which edges it moves.
            var sizeAreaNames = new List<string>
            {
                "leftSizeArea",
                "rightSizeArea",
                "topSizeArea",
                "bottomSizeArea",
                "topLeftSizeArea",
                "bottomRightSizeArea",
                "topRightSizeArea",
                "bottomLeftSizeArea",
            };
            foreach (var name in sizeAreaNames)
            {
                if (!(this.Template.FindName(name, this) is FrameworkElement element))
                {
                    continue;
                }

                element.MouseLeftButtonDown += HandleResizeStart;
                element.MouseLeftButtonUp += HandleResizeEnd;
                element.MouseMove += HandleResize;
            }

            if (this.Template.FindName("PART_MainBorder", this) is FrameworkElement mainBorder)
            {
                // PointToScreen converts the click to screen coordinates, which TrackPopupMenuEx
                // expects.
                mainBorder.MouseRightButtonUp += (s, e) => ShowSystemContextMenu(mainBorder.PointToScreen(e.GetPosition(mainBorder)));
            }

            if (this.Template.FindName("PART_ApplicationIcon", this) is FrameworkElement appIcon)
            {
                appIcon.MouseRightButtonUp += (s, e) => ShowSystemContextMenu(appIcon.PointToScreen(e.GetPosition(appIcon)));
                appIcon.MouseLeftButtonUp += (s, e) => ShowSystemContextMenu(appIcon.PointToScreen(e.GetPosition(appIcon)));
            }

            // Width balancing is wired only when all three parts exist; Loaded gives an initial
            // value and SizeChanged keeps it current.
            if (this.Template.FindName("PART_TitleBar", this) is FrameworkElement title)
            {
                if (this.Template.FindName("PART_LeftSide", this) is FrameworkElement left)
                {
                    if (this.Template.FindName("PART_RightSide", this) is FrameworkElement right)
                    {
                        title.SizeChanged += (a, b) => TitleBarSizeChanged(title, left, right);
                        title.Loaded += (a, b) => TitleBarSizeChanged(title, left, right);
                    }
                }
            }
        }

        public Menu MainMenu
        {
            get { return (Menu)GetValue(MainMenuProperty); }
            set { SetValue(MainMenuProperty, value); }
        }

        public UserControl ProgressControl
        {
            get { return (UserControl)GetValue(ProgressControlProperty); }
            set { SetValue(ProgressControlProperty, value); }
        }

        public ImageSource ApplicationIcon
        {
            get => (ImageSource)GetValue(ApplicationIconProperty);
            set => SetValue(ApplicationIconProperty, value);
        }

        /// <summary>
        /// When true, the min/max handler declines, so Windows applies its default maximize
        /// geometry.
        /// </summary>
        public bool FullScreen { get; set; }

        #region Native Structs

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
        }
        #endregion

        /// <summary>
        /// Ignored while maximized. Capture keeps move events flowing after the pointer leaves the
        /// thin resize rectangle.
        /// </summary>
        private void HandleResizeStart(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Rectangle r))
            {
                return;
            }

            if (WindowState == WindowState.Maximized)
            {
                return;
            }

            _resizeInProcess = true;
            r.CaptureMouse();
        }

        private void HandleResizeEnd(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Rectangle r))
            {
                return;
            }

            if (WindowState == WindowState.Maximized)
            {
                return;
            }

            _resizeInProcess = false;
            r.ReleaseMouseCapture();
        }

        /// <summary>
        /// Resizes from the pointer's window-relative position. A name such as "topLeftSizeArea"
        /// contains both "top" and "left", so both edges move.
        /// </summary>
        private void HandleResize(object sender, MouseEventArgs e)
        {
            if (!_resizeInProcess)
            {
                return;
            }

            if (!(sender is Rectangle r))
            {
                return;
            }

            if (WindowState == WindowState.Maximized)
            {
                return;
            }

            var x = e.GetPosition(this).X;
            var y = e.GetPosition(this).Y;
            r.CaptureMouse();
            if (r.Name.ToLower().Contains("right") && x > 0)
            {
                // With the origin at the window's left edge, the pointer's x is the new width for
                // right-edge drags.
                this.Width = x;
            }

            if (r.Name.ToLower().Contains("left"))
            {
                // For left-edge drags, x is how far the pointer moved past the left edge. Example:
                // Left 100, Width 500, x = -20 gives Left 80 and Width 520.
                this.Left += x;
                x = this.Width - x;
                if (x > 0)
                {
                    this.Width = x;
                }
            }

            if (r.Name.ToLower().Contains("bottom") && y > 0)
            {
                this.Height = y;
            }

            if (r.Name.ToLower().Contains("top"))
            {
                this.Top += y;
                y = this.Height - y;
                if (y > 0)
                {
                    this.Height = y;
                }
            }
        }

        /// <summary>
        /// Shows the window's native system menu at a screen point, with items enabled or grayed to
        /// match the current state, then carries out the chosen command.
        /// </summary>
        private void ShowSystemContextMenu(Point screenPos)
        {
            var wndHelper = new WindowInteropHelper(this);

            var hWnd = wndHelper.Handle;

            var hMenu = NativeMethods.GetSystemMenu(hWnd, false);

            NativeMethods.EnableMenuItem(hMenu, SC_MAXIMIZE, (uint)(WindowState == WindowState.Maximized ? MF_GRAYED : MF_ENABLED));

            if (WindowState == WindowState.Maximized)
            {
                NativeMethods.EnableMenuItem(hMenu, SC_RESTORE, MF_ENABLED);

                NativeMethods.EnableMenuItem(hMenu, SC_MOVE, MF_GRAYED);
                NativeMethods.EnableMenuItem(hMenu, SC_SIZE, MF_GRAYED);
                NativeMethods.EnableMenuItem(hMenu, SC_MAXIMIZE, MF_GRAYED);
            }
            else
            {
                NativeMethods.EnableMenuItem(hMenu, SC_RESTORE, MF_GRAYED);

                NativeMethods.EnableMenuItem(hMenu, SC_MOVE, MF_ENABLED);
                NativeMethods.EnableMenuItem(hMenu, SC_SIZE, MF_ENABLED);
                NativeMethods.EnableMenuItem(hMenu, SC_MAXIMIZE, MF_ENABLED);
            }

            // TPM_RETURNCMD makes the call return the chosen command id instead of sending it, and
            // 0 means the menu was dismissed.
            int cmd = NativeMethods.TrackPopupMenuEx(hMenu, TPM_RETURNCMD, Convert.ToInt32(screenPos.X), Convert.ToInt32(screenPos.Y), hWnd, IntPtr.Zero);

            if (cmd == 0)
            {
                return;
            }

            // Posting the id as WM_SYSCOMMAND lets Windows perform the move, size, restore or
            // other command itself.
            NativeMethods.PostMessage(hWnd, WM_SYSCOMMAND, new IntPtr(cmd), IntPtr.Zero);
        }

        /// <summary>
        /// Sets the right side's minimum width from the title bar and left side. Title 800, left
        /// 200 gives 200; title 300, left 200 gives 100; title 150, left 200 gives -50, stored as
        /// 0.
        /// </summary>
        private void TitleBarSizeChanged(FrameworkElement title, FrameworkElement left, FrameworkElement right)
        {
            var minWidth = title.ActualWidth > left.ActualWidth * 2 ? left.ActualWidth : title.ActualWidth - left.ActualWidth;
            right.MinWidth = minWidth > 0 ? minWidth : 0;
        }

        /// <summary>
        /// Handles only WM_GETMINMAXINFO and leaves other messages' handled flag as it was. The
        /// return value is 0 in every case.
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    handled = HandleGetMinMaxInfo(hwnd, lParam);
                    break;
            }
            return (IntPtr)0;
        }

        /// <summary>
        /// Fills the native MINMAXINFO so a maximized window covers the nearest monitor's work area
        /// rather than the full monitor. Returning false on any failure leaves default handling in
        /// place.
        /// </summary>
        private bool HandleGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            if (this.FullScreen)
            {
                return false;
            }

            try
            {
                var source = HwndSource.FromHwnd(hwnd);
                if (source?.CompositionTarget == null)
                {
                    // Exceptions are used here to jump to the catch block, which returns false.
                    throw new ArgumentException();
                }
                var monitor = NativeMethods.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                if (monitor == IntPtr.Zero)
                {
                    throw new ArgumentException();
                }
                var monitorInfo = new MONITORINFO();
                NativeMethods.GetMonitorInfo(monitor, monitorInfo);
                var workingArea = monitorInfo.rcWork;
                var monitorArea = monitorInfo.rcMonitor;
                var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO))!;
                // Coordinates are relative to the monitor's origin. A 40-pixel taskbar at the top
                // gives work-area top 40 against monitor top 0, so the maximized Y becomes 40.
                mmi.ptMaxPosition.X = Math.Abs(workingArea.left - monitorArea.left);
                mmi.ptMaxPosition.Y = Math.Abs(workingArea.top - monitorArea.top);
                mmi.ptMaxSize.X = Math.Abs(workingArea.right - workingArea.left);
                mmi.ptMaxSize.Y = Math.Abs(workingArea.bottom - workingArea.top);
                // MinWidth and MinHeight are device-independent units; TransformToDevice converts
                // them to pixels, so at 150% scaling a MinWidth of 400 becomes 600.
                mmi.ptMinTrackSize = (POINT)source.CompositionTarget.TransformToDevice.Transform(new Point(this.MinWidth, this.MinHeight));
                // Writes the modified struct back into the buffer Windows reads after the message
                // returns.
                Marshal.StructureToPtr(mmi, lParam, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void HandleSourceInitialized(object? sender, EventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(handle)?.AddHook(WindowProc);
        }
    }
}
