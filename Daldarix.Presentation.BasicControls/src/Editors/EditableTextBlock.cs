/*
 * Shows text that becomes an editable box when clicked after the control has held focus for at
 * least the system double-click interval. Gaining focus starts a timer sized to that interval, and
 * when it elapses the control becomes eligible. An unmodified mouse down and up pair then switches
 * IsEditing on. Once the control has loaded, its focus handlers attach to the enclosing
 * TreeViewItem if there is one, otherwise to the control itself. A static field lets only one
 * instance edit at a time, and losing focus, Tab or Return ends editing.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Timers;
using Daldarix.Presentation.BasicControls.Helpers;

namespace Daldarix.Presentation.BasicControls.Editors
{
    public partial class EditableTextBlock : UserControl, IDisposable
    {
        private readonly Timer _timer;
        private bool _disposed;
        private bool _canEdit;
        private bool _mouseEventStarted;
        private DependencyObject _parent;

        public EditableTextBlock()
        {
            InitializeComponent();

            _canEdit = false;

            // The interval is the system double-click time in milliseconds, so a click that counts
            // as part of a double-click never enables editing.
            this._timer = new Timer(SystemInformationHelper.NativeMethods.GetDoubleClickTime());
            // Elapsed is raised on a thread-pool thread, not the dispatcher. It only sets the flag
            // and stops the timer, so it fires once per focus gain.
            this._timer.Elapsed
                += (o, e) =>
                {
                    _canEdit = true;
                    _timer.Stop();
                };

            // The parent lookup waits for Loaded because the visual tree is not connected yet in
            // the constructor.
            Loaded += WireUpControl;
        }

        private void WireUpControl(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means a later Loaded does not wire the focus handlers a second
            // time.
            Loaded -= WireUpControl;

            // get our parent treeviewitem
            var tvi = this.FindVisualParent<TreeViewItem>();
            if (tvi != null)
            {
                // _parent records which element received the handlers, so UnWireControl and
                // OnLostFocus both refer to the same element.
                _parent = tvi;
                tvi.GotFocus += OnGotFocus;
                tvi.LostFocus += OnLostFocus;
            }
            else
            {
                _parent = this;
                GotFocus += OnGotFocus;
                LostFocus += OnLostFocus;
            }
        }

        private void UnWireControl()
        {
            // get our parent treeviewitem
            var tvi = _parent as TreeViewItem;
            if (tvi != null)
            {
                tvi.GotFocus -= OnGotFocus;
                tvi.LostFocus -= OnLostFocus;
            }
            else
            {
                GotFocus -= OnGotFocus;
                LostFocus -= OnLostFocus;
            }
        }

        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(EditableTextBlock),
                new PropertyMetadata(false));
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set
            {
                // Bindings and styles call SetValue directly, so the focus and caret moves below
                // run only when IsEditing is assigned through this CLR property.
                SetValue(IsEditingProperty, value);
                if (value)
                {
                    PART_DisplayBox.Focus();
                    // A caret index past the end leaves the caret after the last character.
                    PART_DisplayBox.CaretIndex = int.MaxValue;
                }
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock),
                new PropertyMetadata(null));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(EditableTextBlock),
                new PropertyMetadata(null));
        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        private void BeginEvaluateEntryToEditMode(object sender, MouseButtonEventArgs e)
        {
            // A click with Ctrl, Shift or any other modifier held never arms edit mode.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                _mouseEventStarted = true;
            }
        }

        private void EndEvaluateEntryToEditMode(object sender, MouseButtonEventArgs e)
        {
            // Edit mode starts only if the mouse down was armed and the timer had already elapsed;
            // otherwise IsEditing is set false.
            if (_mouseEventStarted)
                IsEditing = _canEdit;

            _mouseEventStarted = false;
        }

        public void StopEditing()
        {
            // Stopping the timer means eligibility has to be earned again after the next focus
            // gain.
            _timer.Stop();
            IsEditing = false;
            _canEdit = false;
            _mouseEventStarted = false;
        }

        private static EditableTextBlock Editor;

        void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // The static Editor is shared by every instance, so focusing one instance ends editing
            // in whichever instance held it.
            if (Editor != null && !object.Equals(Editor, this))
                Editor.StopEditing();
            Editor = this;

            // The timer runs only while not editing. Marking the event handled stops it from
            // bubbling to outer handlers.
            if (!IsEditing)
                _timer.Start();
            e.Handled = true;
        }

        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // If the event came from the wired element and focus is still on that element or on
            // the edit box, editing continues; any other destination stops it.
            var fe = FocusManager.GetFocusedElement(Application.Current.MainWindow) as DependencyObject;

            if (object.Equals(sender, _parent) &&
                (object.Equals(fe, _parent) || object.Equals(fe, PART_DisplayBox)))
                return;

            StopEditing();
        }

        #region " IDisposable implementation "

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose call returns here, so the timer and handlers are released only
            // once.
            if (_disposed)
                return;

            if (disposing)
            {
                _timer?.Dispose();
                UnWireControl();
            }

            _disposed = true;
        }

        #endregion

        private void EvaluateEditComplete(object sender, KeyEventArgs e)
        {
            // Tab and Return end editing; other keys are left to the edit box.
            if (e.Key == Key.Tab || e.Key == Key.Return)
                StopEditing();
        }
    }
}
