/*
 * Implements a templated TimeSpan editor whose Value can be changed by typing in a template text
 * box, dragging a thumb, or clicking repeat buttons. OnApplyTemplate looks up the optional parts
 * and wires their events, and UpdateTextBoxBinding binds the text box two-way to Value through a
 * converter and a bounds validation rule. The text box handlers keep a one-character selection
 * over an "hh:mm" layout and share the selectionLocked flag, so that selection moves made by code
 * are not adjusted again. The drag and button handlers compute a new minute count, clamp it to
 * MinValue..MaxValue and assign Value, whose change callback raises ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Common.Base.General;
using Daldarix.Presentation.BasicControls.Converters;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// Every template part is optional: a part that is missing or of another type leaves its field
    /// null, and the features that depend on it are skipped.
    /// </summary>
    [TemplatePart(Name = PART_TEXTBOX_NAME, Type = typeof (TextBox))]
    [TemplatePart(Name = PART_THUMB_NAME, Type = typeof (Thumb))]
    [TemplatePart(Name = PART_UPBUTTON_NAME, Type = typeof (RepeatButton))]
    [TemplatePart(Name = PART_DOWNBUTTON_NAME, Type = typeof (RepeatButton))]
    public class TimespanTextBox : Control
    {
        #region Fields

        private const string PART_TEXTBOX_NAME = "PART_TextBox";
        private const string PART_THUMB_NAME = "PART_Thumb";
        private const string PART_UPBUTTON_NAME = "PART_UpButton";
        private const string PART_DOWNBUTTON_NAME = "PART_DownButton";
        /// <summary>
        /// Set to true around code that moves the selection, so OnSelectionChanged does not apply
        /// its one-character rule to those moves. When OnSelectionChanged finds the flag set, it
        /// only clears it.
        /// </summary>
        private bool selectionLocked = false;
        private Thumb thumb;
        private TextBox textBox;
        private RepeatButton upButton, downButton;
        /// <summary>
        /// Stays false from DragStarted until the first DragDelta, which lets OnDragCompleted tell
        /// a plain click on the thumb from a real drag.
        /// </summary>
        private bool dragDidMove;
        /// <summary>
        /// Mouse position relative to this control. It is reset after every delta, so each delta
        /// measures movement since the previous delta rather than since the drag began.
        /// </summary>
        private Point dragStartPoint;

        #endregion

        #region RoutedEvents

        /// <summary>
        /// A bubbling event raised from OnValueChanged that carries the old and new TimeSpan.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
                                                                                                RoutingStrategy.Bubble,
                                                                                                typeof (
                                                                                                    RoutedPropertyChangedEventHandler
                                                                                                    <TimeSpan>),
                                                                                                typeof (
                                                                                                    TimespanTextBox));

        public event RoutedPropertyChangedEventHandler<TimeSpan> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Defaults to a zero TimeSpan and binds two-way by default, so a XAML binding on Value
        /// writes the edited value back to its source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                                        typeof (TimeSpan),
                                        typeof (TimespanTextBox),
                                        new FrameworkPropertyMetadata(new TimeSpan(), FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                                 FrameworkPropertyMetadataOptions.AffectsRender |
                                                                                 FrameworkPropertyMetadataOptions.Inherits |
                                                                                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                 new PropertyChangedCallback(OnValueChanged)));


        public TimeSpan Value
        {
            get { return (TimeSpan) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Raises ValueChanged only when Validation reports no error on this control itself. The
        /// bounds rule sits on the inner text box binding, so errors from that rule are not what
        /// this check reads.
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TimespanTextBox numeric = (TimespanTextBox) o;

            if (!numeric.HasValidationError)
            {
                RoutedPropertyChangedEventArgs<TimeSpan> eventArg =
                    new RoutedPropertyChangedEventArgs<TimeSpan>((TimeSpan) e.OldValue, (TimeSpan) e.NewValue,
                                                                 ValueChangedEvent);

                numeric.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// MinValue and MaxValue default to a range of 0 to 23 hours. Drag and button changes are
        /// clamped to them, and they are copied into the validation rule when the binding is built.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue",
                                        typeof (TimeSpan),
                                        typeof (TimespanTextBox),
                                        new PropertyMetadata(TimeSpan.FromMinutes(0)));

        public TimeSpan MinValue
        {
            get { return (TimeSpan) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public TimeSpan MaxValue
        {
            get { return (TimeSpan) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
                                        typeof (TimeSpan),
                                        typeof (TimespanTextBox),
                                        new PropertyMetadata(TimeSpan.FromHours(23)));

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ValidateTextBoxValueProperty =
               DependencyProperty.Register("ValidateTextBoxValue", typeof(bool), typeof(TimespanTextBox),
                   new FrameworkPropertyMetadata(System.Boolean.Parse("true"),OnValidateTextBoxValueChanged));

        /// <summary>
        /// Gets or sets the ValidateTextBoxValue property. This dependency property 
        /// indicates whether the text box value is checked against the bounds.
        /// </summary>
        public bool ValidateTextBoxValue
        {
            get { return (bool)GetValue(ValidateTextBoxValueProperty); }
            set { SetValue(ValidateTextBoxValueProperty, value); }
        }

        /// <summary>
        /// Handles changes to the ValidateTextBoxValue property.
        /// </summary>
        private static void OnValidateTextBoxValueChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            TimespanTextBox target = (TimespanTextBox)d;
            // textBox is null until OnApplyTemplate runs, so a change made before that is picked
            // up later, when OnApplyTemplate builds the binding.
            if (target.textBox != null)
            {
                target.UpdateTextBoxBinding();
            }
        }

        /// <summary>
        /// The format string is handed to the text box binding as its StringFormat. Changing it
        /// rebuilds that binding.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty =
            DependencyProperty.Register("NumberFormat",
                                        typeof (string),
                                        typeof (TimespanTextBox),
                                        new FrameworkPropertyMetadata(@"{0:d\.hh\:mm}", OnNumberFormatChanged));

        public String NumberFormat
        {
            get { return (string) GetValue(NumberFormatProperty); }
            set { SetValue(NumberFormatProperty, value); }
        }

        /// <summary>
        /// Handles changes to the NumberFormat property.
        /// </summary>
        private static void OnNumberFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimespanTextBox target = d as TimespanTextBox;
            if (target == null) { return; }
            if (target.textBox != null)
            {
                target.UpdateTextBoxBinding();
            }
        }

        /// <summary>
        /// Multiplier of minutes per pixel in OnDragDelta. With the default of 1, one pixel of
        /// movement is one minute before the Shift or Ctrl factor is applied.
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty =
            DependencyProperty.Register("Sensitivity",
                                        typeof (int),
                                        typeof (TimespanTextBox),
                                        new PropertyMetadata(1));

        public int Sensitivity
        {
            get { return (int) GetValue(SensitivityProperty); }
            set { SetValue(SensitivityProperty, value); }
        }

        /// <summary>
        /// Chooses which mouse axes change the value during a drag. With Both, the horizontal and
        /// vertical contributions are added together.
        /// </summary>
        public static readonly DependencyProperty DragModeProperty =
            DependencyProperty.Register("DragMode",
                                        typeof (DragMode),
                                        typeof (TimespanTextBox),
                                        new PropertyMetadata(DragMode.Horizontal));

        public DragMode DragMode
        {
            get { return (DragMode) GetValue(DragModeProperty); }
            set { SetValue(DragModeProperty, value); }
        }

        /// <summary>
        /// True between OnDragStarted and OnDragCompleted. No default is given, so it starts as
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty =
            DependencyProperty.Register("IsDragging",
                                        typeof (bool),
                                        typeof (TimespanTextBox));

        public bool IsDragging
        {
            get { return (bool) GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty TextBoxUpdateSourceTriggerProperty =
              DependencyProperty.Register("TextBoxUpdateSourceTrigger", typeof(System.Windows.Data.UpdateSourceTrigger), typeof(TimespanTextBox),
                  new PropertyMetadata(System.Windows.Data.UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// Gets or sets the update source trigger used by the text box binding.
        /// </summary>
        public System.Windows.Data.UpdateSourceTrigger TextBoxUpdateSourceTrigger
        {
            // Read only when UpdateTextBoxBinding runs, so a new value takes effect only at the
            // next rebuild (template application, or a NumberFormat or ValidateTextBoxValue
            // change).
            get { return (System.Windows.Data.UpdateSourceTrigger)GetValue(TextBoxUpdateSourceTriggerProperty); }
            set { SetValue(TextBoxUpdateSourceTriggerProperty, value); }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Writes into the binding on this control's own Text property, not the template text box
        /// binding, and if no such binding exists the value is dropped.
        /// </summary>
        public System.Windows.Data.IValueConverter Converter
        {
            set
            {
                var expression = this.GetBindingExpression(TextBox.TextProperty);
                if (expression != null)
                {
                    expression.ParentBinding.Converter = value;
                }
            }
        }

        /// <summary>
        /// Like Converter, this writes into the binding on this control's own Text property, and
        /// the value is dropped when no such binding exists.
        /// </summary>
        public object ConverterParameter
        {
            set
            {
                var expression = this.GetBindingExpression(TextBox.TextProperty);
                if (expression != null)
                {
                    expression.ParentBinding.ConverterParameter = value;
                }
            }
        }

        /// <summary>
        /// Reads the Validation error state attached to this control. OnValueChanged uses it to
        /// suppress ValueChanged.
        /// </summary>
        public bool HasValidationError
        {
            get { return Validation.GetHasError(this); }
        }

        #endregion

        #region Class constructors

        static TimespanTextBox()
        {
            // Lets the control find its default style keyed by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (TimespanTextBox),
                                                     new FrameworkPropertyMetadata(typeof (TimespanTextBox)));
        }

        #endregion

        #region Member functions

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Makes keyboard focus go to the inner text box instead of to this control.
            Focusable = false;

            thumb = Template.FindName(PART_THUMB_NAME, this) as Thumb;
            if (thumb != null)
            {
                thumb.DragStarted += OnDragStarted;
                thumb.DragDelta += OnDragDelta;
                thumb.DragCompleted += OnDragCompleted;
            }

            textBox = Template.FindName(PART_TEXTBOX_NAME, this) as TextBox;
            if (textBox != null)
            {
                textBox.LostFocus += OnTextBoxLostFocus;
                textBox.GotFocus += OnTextBoxGotFocus;
                textBox.KeyUp += OnTextBoxKeyUp;
                textBox.PreviewKeyDown += OnPreviewKeyDown;
                textBox.TextChanged += OnTextChanged;
                textBox.SelectionChanged += OnSelectionChanged;
                textBox.PreviewTextInput += OnPreviewTextInput;

                // Built here because the text box only exists once the template has been applied.
                UpdateTextBoxBinding();
            }

            upButton = Template.FindName(PART_UPBUTTON_NAME, this) as RepeatButton;
            if (upButton != null)
            {
                // A RepeatButton keeps raising Click while it is held down, so each repeat steps
                // the value by 1 minute, or by 10 with Ctrl held.
                upButton.Click += (s, e) => OnIncrement();
            }

            downButton = Template.FindName(PART_DOWNBUTTON_NAME, this) as RepeatButton;
            if (downButton != null)
            {
                downButton.Click += (s, e) => OnDecrement();
            }
        }

        /// <summary>
        /// Reshapes typed input into "hh:mm" with the first minute digit selected. Every branch
        /// that rewrites the text sets e.Handled, so the typed character is not inserted a second
        /// time. Input that matches no branch passes through to the text box unchanged.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {

                // A second digit typed after a single character completes the hour. For example,
                // "1" followed by "2" becomes "12:00", with index 3 (the "0" after the colon)
                // selected.
                if (txtBox.Text.Length == 1 && Char.IsDigit(e.Text, 0))
                {
                    #region one digit in textbox, add in two more at the end and move selection to the minute part
                    selectionLocked = true;
                    string newText = txtBox.Text + e.Text + ":00";
                    txtBox.Text = newText;
                    txtBox.SelectionStart = 3;
                    txtBox.SelectionLength = 1;
                    selectionLocked = false;
                    e.Handled = true;
                    #endregion
                }
                else if (e.Text == ":")
                {
                    #region typed ":"
                    if (txtBox.Text.Contains(":"))
                    {
                        #region there's already an hour seperator, so move the selection to the minutes
                        int colonPosition = txtBox.Text.IndexOf(":");
                        if (colonPosition >= 0)
                        {
                            selectionLocked = true;
                            // A selection that covers the whole text is treated as select-all: the
                            // text is reset to "00:00" instead of only moving the selection.
                            if (txtBox.SelectionLength == txtBox.Text.Length)
                            {
                                //this equals a "select all", which will then be replaced with "00:00"
                                txtBox.Text = "00:00";
                                txtBox.SelectionStart = 3;
                                txtBox.SelectionLength = 1;
                            }
                            else
                            {
                                // Selects the first character after the colon. For "7:45", the
                                // colon is at index 1, so "4" at index 2 is selected.
                                txtBox.SelectionStart = colonPosition + 1;
                                txtBox.SelectionLength = 1;
                            }
                            selectionLocked = false;

                            e.Handled = true;
                        }
                        #endregion
                    }
                    else
                    {
                        // One or two characters with no colon are taken as the hour and padded.
                        // For example, "5" becomes "05:00" and "12" becomes "12:00". Both results
                        // have the minutes starting at index 3.
                        if (txtBox.Text.Length > 0 && txtBox.Text.Length <= 2)
                        {
                            selectionLocked = true;

                            string hourText;
                            if (txtBox.Text.Length == 2)
                            {
                                hourText = txtBox.Text + ":00";
                            }
                            else
                            {
                                hourText = "0" + txtBox.Text + ":00";
                            }
                            txtBox.Text = hourText;
                            txtBox.SelectionStart = 3;
                            txtBox.SelectionLength = 1;

                            selectionLocked = false;

                            e.Handled = true;
                        }
                        else
                        {
                            //invalid, so replace the whole string with 00:00 and preselect the minutes part
                            selectionLocked = true;
                            txtBox.Text = "00:00";
                            txtBox.SelectionStart = 3;
                            txtBox.SelectionLength = 1;
                            selectionLocked = false;

                            e.Handled = true;
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Keeps a one-character selection when the user clicks or moves the caret. Selection
        /// changes made while selectionLocked is set only clear the flag and are not adjusted.
        /// </summary>
        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                if (!selectionLocked)
                {
                    selectionLocked = true;

                    // Widens a bare caret to one character and steps past the colon. For example,
                    // a click at index 2 in "12:30" selects ":", and the start moves to 3, which
                    // selects "3".
                    if (txtBox.SelectionLength == 0)
                    {
                        txtBox.SelectionLength = 1;
                        if (txtBox.SelectedText == ":")
                        {
                            txtBox.SelectionStart += 1;

                            // Outside this branch the flag stays set, so the next SelectionChanged
                            // only clears it instead of adjusting the selection again.
                            selectionLocked = false;
                        }
                    }
                    // Index 5 is the end of a five-character "hh:mm" text. Stepping back selects
                    // the last minute digit.
                    if (txtBox.SelectionStart == 5)
                    {
                        txtBox.SelectionStart -= 1;
                        txtBox.SelectionLength = 1;

                    }
                }
                else
                {
                    selectionLocked = false;
                }

                // Marks the routed event as handled so it stops bubbling past this control.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs on every text change, including those made by OnPreviewTextInput and by the binding
        /// when Value changes.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                //this is necessary so that when the textbox loses focus and the timespan is displayed, 
                //the minutes are always we selected
                if (txtBox.SelectionStart == 5)
                {
                    txtBox.SelectionStart -= 1;
                    txtBox.SelectionLength = 1;
                }

            }
        }

        /// <summary>
        /// Replaces the default caret movement for the arrow keys with one-character selection
        /// stepping that skips the colon. e.Handled stops the text box from also moving the caret.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                if (e.Key == Key.Right)
                {
                    selectionLocked = true;
                    // For example, in "12:30" with "2" (index 1) selected, Right moves to index 2.
                    // That selects ":", so the start moves on to 3.
                    if (txtBox.SelectionStart < txtBox.Text.Length)
                    {
                        txtBox.SelectionStart += 1;
                    }
                    txtBox.SelectionLength = 1;

                    if (txtBox.SelectedText == ":")
                    {
                        txtBox.SelectionStart += 1;
                    }
                    selectionLocked = false;
                    e.Handled = true;
                }
                else if (e.Key == Key.Left)
                {
                    selectionLocked = true;

                    // At index 0, Left keeps the start at 0 and re-selects the first character.
                    if (txtBox.SelectionStart > 0)
                    {
                        txtBox.SelectionStart -= 1;
                    }
                    txtBox.SelectionLength = 1;

                    if (txtBox.SelectedText == ":")
                    {
                        txtBox.SelectionStart -= 1;
                    }
                    selectionLocked = false;
                    e.Handled = true;
                }
            }


        }

        /// <summary>
        /// Requires the template to have been applied, because textBox is null before then.
        /// </summary>
        public void SelectAll()
        {
            textBox.SelectAll();
        }

        /// <summary>
        /// Turns mouse movement since the last delta into minutes and adds them to Value.
        /// BeganEditingEvent is raised on the first delta of each drag only.
        /// </summary>
        public void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (!dragDidMove)
            {
                //send a BeganEditingEvent
                this.RaiseEvent(new RoutedEventArgs(ControlEvents.BeganEditingEvent));
                
            }

            // Shift multiplies the step by 5 and Ctrl by 0.5. When both keys are held, Shift wins
            // because it is checked first.
            double tempSensitivity = 1;
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                tempSensitivity = 5;
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                tempSensitivity = 0.5;
            }


            Point currentPosition = Mouse.GetPosition(this);

            TimeSpan temp = Value;
            if (DragMode == DragMode.Both || DragMode == DragMode.Horizontal)
            {
                // Fractional minutes are truncated toward zero. For example, 10 px right with
                // Sensitivity 1 and Shift held gives 50 minutes, and 3 px with Ctrl held gives
                // 1.5, which becomes 1 minute.
                temp += TimeSpan.FromMinutes((int)((currentPosition.X - dragStartPoint.X) * Sensitivity * tempSensitivity));
            }
            if (DragMode == DragMode.Both || DragMode == DragMode.Vertical)
            {
                // Screen Y grows downward, so the vertical movement is subtracted: dragging 4 px
                // up (delta -4) adds 4 minutes.
                temp -= TimeSpan.FromMinutes((int)((currentPosition.Y - dragStartPoint.Y) * Sensitivity * tempSensitivity));
            }

            // The value is clamped to MinValue first and then to MaxValue. If MinValue were above
            // MaxValue, the result would be MaxValue.
            temp = TimeSpan.FromMinutes(Math.Max(temp.TotalMinutes, MinValue.TotalMinutes));
            temp = TimeSpan.FromMinutes(Math.Min(temp.TotalMinutes, MaxValue.TotalMinutes));

            Value = temp;


            // Re-anchors at the current position, so the next delta counts only the new movement.
            dragStartPoint = Mouse.GetPosition(this);

            dragDidMove = true;
            e.Handled = true;
        }

        /// <summary>
        /// Starts a drag session. The start point recorded here is the reference for the first
        /// delta.
        /// </summary>
        public void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            dragDidMove = false;
            IsDragging = true;
            dragStartPoint = Mouse.GetPosition(this);
        }

        public void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            Cursor = Cursors.Arrow;
            IsDragging = false;

            // Without movement, the thumb press is treated as a click that opens text editing: the
            // thumb is hidden so the text box underneath takes input, and OnTextBoxLostFocus shows
            // it again.
            if (!dragDidMove)
            {
                textBox.Focus();
                thumb.Visibility = Visibility.Hidden;
            }
            else
            {

                //send a EndedEditingEvent
                this.RaiseEvent(new RoutedEventArgs(ControlEvents.EndedEditingEvent));
            }
            
        }

        public void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the whole text on focus, which makes the select-all branches in
            // OnPreviewTextInput apply to the next ":" typed.
            textBox.SelectAll();
        }

        /// <summary>
        /// Restores the drag thumb once text editing ends.
        /// </summary>
        public void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (thumb != null)
            {
                thumb.Visibility = Visibility.Visible;
            }

            if (textBox != null && Validation.GetHasError(textBox))
            {
                // Invalid text is replaced with TimeSpan's default ToString form rather than
                // NumberFormat. For example, 1 h 30 min gives "01:30:00".
                textBox.Text = Value.ToString();
            }
        }

        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return moves focus to the next element, which triggers OnTextBoxLostFocus.
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Adds 1 minute, or 10 with Ctrl held, and then clamps. For example, 22:55 plus 10 is 1385
        /// minutes, which with the default MaxValue is clamped to 1380 (23:00).
        /// </summary>
        private void OnIncrement()
        {
            int tempSensitivity = 1;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                tempSensitivity = 10;
            }

            double temp = Value.TotalMinutes + tempSensitivity;
            temp = Math.Max(temp, MinValue.TotalMinutes);
            temp = Math.Min(temp, MaxValue.TotalMinutes);
            Value = TimeSpan.FromMinutes(temp);
        }

        /// <summary>
        /// Mirrors OnIncrement, subtracting the step. With the default MinValue, a result below
        /// zero is clamped to 0.
        /// </summary>
        private void OnDecrement()
        {
            int tempSensitivity = 1;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                tempSensitivity = 10;
            }
            double temp = Value.TotalMinutes - tempSensitivity;
            temp = Math.Max(temp, MinValue.TotalMinutes);
            temp = Math.Min(temp, MaxValue.TotalMinutes);
            Value = TimeSpan.FromMinutes(temp);
        }

        /// <summary>
        /// Builds a fresh two-way binding from the inner text box Text to Value on this control,
        /// using the current format, update trigger and bounds. SetBinding replaces any earlier
        /// binding.
        /// </summary>
        private void UpdateTextBoxBinding()
        {
            Binding b = new Binding("Value")
                            {
                                Source = this,
                                StringFormat = NumberFormat,
                                UpdateSourceTrigger = TextBoxUpdateSourceTrigger,
                                Converter = new TimeSpanToStringConverter()
                            };

            // MinValue and MaxValue are copied into the rule at build time. Changing them later
            // does not rebuild the binding, so the rule keeps the old bounds until the next
            // rebuild.
            TimeSpanStringValidationRule tempRule = new TimeSpanStringValidationRule(MinValue, MaxValue)
                                         {
                                             CheckBounds = ValidateTextBoxValue
                                         };


            b.ValidationRules.Add(tempRule);

            textBox.SetBinding(TextBox.TextProperty, b);
        }

        #endregion
    }
}
