/*
 * Captures a keyboard shortcut. An unmodified click on the display block turns on edit mode, and
 * the next non-modifier keystroke is composed into text such as Ctrl+Shift+K. The composed text is
 * kept in tex and written to Text only when EditItemCommand.CanExecute accepts it, so the bound
 * command can reject a combination. Return stops editing, Delete or Backspace runs
 * RemoveShortcutCommand, and focus moving anywhere but the edit box also stops editing. A static
 * field lets only one instance edit at a time.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Daldarix.Presentation.BasicControls.Editors
{
    public partial class HotKeyEditableTextBlock : UserControl
    {
        /// <summary>
        /// Set true on every mouse down, so any unmodified click enters edit mode on release, with
        /// no waiting period.
        /// </summary>
        private bool _canEdit;
        private bool _mouseEventStarted;

        public HotKeyEditableTextBlock()
        {
            InitializeComponent();
            _canEdit = false;
            // The focus handlers go on the inner display block, not on the control, and Dispose
            // removes them again.
            PART_DisplayBlock.GotFocus += OnGotFocus;
            PART_DisplayBlock.LostFocus += OnLostFocus;
        }

        /// <summary>
        /// Mouse down both grants and arms editing, but the modifier check in
        /// BeginEvaluateEntryToEditMode can still prevent the arming.
        /// </summary>
        public void PART_DisplayBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _canEdit = true;
            BeginEvaluateEntryToEditMode(sender,e);
        }  

        public void PART_DisplayBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            EndEvaluateEntryToEditMode(sender,e);
        }


        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(HotKeyEditableTextBlock),
            new PropertyMetadata(false));

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set
            {
                SetValue(IsEditingProperty, value);
                if (value)
                {
                    PART_DisplayBox.Focus();
                    PART_DisplayBox.SelectAll();
                    // Selecting all and using a fully transparent caret brush shows the current
                    // shortcut as one highlighted block with no visible caret.
                    PART_DisplayBox.CaretBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                }
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(HotKeyEditableTextBlock),
            new PropertyMetadata(null));
        /// <summary>
        /// Holds the last combination composed by EvaluateEditComplete; DoOnEditComplete tests this
        /// value, not Text.
        /// </summary>
        string tex="";
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(HotKeyEditableTextBlock),
            new PropertyMetadata(null));

        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }
        public static readonly DependencyProperty EditCommandParamterProperty =
            DependencyProperty.Register("EditCommandParameter", typeof(Object), typeof(HotKeyEditableTextBlock),
            new PropertyMetadata(null));

        public Object EditCommandParameter
        {
            get { return (Object)GetValue(EditCommandParamterProperty); }
            set { SetValue(EditCommandParamterProperty, value); }
        }
        public static readonly DependencyProperty EditItemCommandProperty =
            DependencyProperty.Register("EditItemCommand", typeof(ICommand), typeof(HotKeyEditableTextBlock),
            new PropertyMetadata(null));

        public ICommand EditItemCommand
        {
            get { return (ICommand)GetValue(EditItemCommandProperty); }
            set { SetValue(EditItemCommandProperty, value); }
        }

        public static readonly DependencyProperty RemoveShortcutCommandProperty =
            DependencyProperty.Register("RemoveShortcutCommand", typeof(ICommand), typeof(HotKeyEditableTextBlock),
            new PropertyMetadata(null));

        public ICommand RemoveShortcutCommand
        {
            get { return (ICommand)GetValue(RemoveShortcutCommandProperty); }
            set { SetValue(RemoveShortcutCommandProperty, value); }
        }
        /// <summary>
        /// Runs the same CanExecute check as a key press and discards the result, so Text is not
        /// changed here.
        /// </summary>
        private void OnAddOrEditComplete(object sender, RoutedEventArgs e)
        {
            DoOnEditComplete(sender, e, true);
        }

        private void BeginEvaluateEntryToEditMode(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                _mouseEventStarted = true;
            }
        }

        private void EndEvaluateEntryToEditMode(object sender, MouseButtonEventArgs e)
        {
            if (_mouseEventStarted)
                IsEditing = _canEdit;

            _mouseEventStarted = false;
            PART_DisplayBlock.LostFocus += OnLostFocus;
            PART_DisplayBlock.LostFocus -= OnLostFocus;
        }

        /// <summary>
        /// Clears only the edit state and flags; there is no timer to reset here.
        /// </summary>
        public void StopEditing()
        {
            IsEditing = false;
            _canEdit = false;
            _mouseEventStarted = false;
        }

        /// <summary>
        /// Shared by all instances, so gaining focus in one instance ends editing in the one that
        /// held it before.
        /// </summary>
        private static HotKeyEditableTextBlock _editor;

        void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (_editor != null && !object.Equals(_editor, this))
                _editor.StopEditing();
            _editor = this;

            // Marking the event handled keeps the focus event from bubbling past the display
            // block.
            e.Handled = true;
        }

        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var fe = FocusManager.GetFocusedElement(Application.Current.MainWindow) as DependencyObject;
           
            // Only a move into the edit box keeps editing. Any other target stops it, including no
            // focused element at all.
            if (object.Equals(fe, PART_DisplayBox))
                return;

            StopEditing();
        }

        /// <summary>
        /// Detaches the focus handlers that the constructor added to the display block.
        /// </summary>
        public void Dispose()
        {
            PART_DisplayBlock.GotFocus -= OnGotFocus;
            PART_DisplayBlock.LostFocus -= OnLostFocus;
        }

        private void EvaluateEditComplete(object sender, KeyEventArgs e)
        {
            // Every key is marked handled, so the edit box never receives typed characters. Text
            // changes only through the composition below.
            e.Handled = true;
            if (e.Key == Key.Return)
            {
                StopEditing();
            }
           else if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                // Delete and Backspace clear the shortcut through the bound command, passing the
                // event sender as parameter.
                RemoveShortcutCommand.Execute(sender);
            }
            else
            {
                // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
                // Alt+F is read here as F.
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;
                // A lone modifier press is ignored, and the control keeps waiting for the key that
                // completes the combination.
                if (key == Key.LeftShift || key == Key.RightShift ||
                    key == Key.LeftCtrl || key == Key.RightCtrl ||
                    key == Key.LeftAlt || key == Key.RightAlt ||
                    key == Key.LWin || key == Key.RWin)
                {
                    return;
                }

                // Prefixes always come in the order Ctrl, Shift, Alt, whatever the press order,
                // and the Windows key is never written as a modifier. For example, holding Shift
                // then Ctrl and pressing K gives Ctrl+Shift+K.
                var sb = new StringBuilder();
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                    sb.Append("Ctrl+");
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                    sb.Append("Shift+");
                if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                    sb.Append("Alt+");
                if (key >= Key.D0 && key <= Key.D9)  //To remove the D in Key.D0 strings since users weren't expecting it, IT IS VALID! i.e. Ctrl+Shift+D0
                {
                    // Example: Ctrl held with the top-row 5 reports D5, and Substring(1) turns it
                    // into 5, giving Ctrl+5.
                    sb.Append(key.ToString().Substring(1));
                }
                else
                {
                    sb.Append(key.ToString());
                } 
                
                tex = sb.ToString();
                // A combination the command rejects leaves the previous Text shown.
                if (DoOnEditComplete(sender, e, true))
                {
                    Text = tex;
                }
            }
        }

        private bool DoOnEditComplete(object sender, RoutedEventArgs e, bool executeAddItemCommand)
        {
            // Only CanExecute is consulted, with the composed text; the command is not executed
            // here.
            if (EditItemCommand.CanExecute(tex))
            {
                return true;
            }
            return false; ;
        }
    }
}
