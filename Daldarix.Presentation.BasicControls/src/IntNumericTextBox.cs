/*
 * Implements an integer input control that keeps an int Value within MinValue and MaxValue and
 * lets the user change it three ways: typing into the templated TextBox, clicking the up and down
 * RepeatButtons, or dragging the Thumb. OnApplyTemplate finds the optional template parts, hooks
 * their events and builds the TextBox Text binding through UpdateTextBoxBinding. That binding is
 * rebuilt whenever the format, limits, converter or validation flag change, because those settings
 * are copied into it when it is created. Every path ends by writing Value, whose change callback
 * raises the bubbling ValueChanged event unless the control reports a validation error.
 */
using Daldarix.Common.Base.General;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    /// <summary>
    /// A numeric input box with several features:
    /// Spinners for increment/decrement by 1 (10 with ctrl)
    /// Drag to change value (2 times slower with ctrl and 5 times faster with shift)
    /// Negative numbers supported
    /// </summary>
    [TemplatePart(Name = PART_TEXTBOX_NAME, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_THUMB_NAME, Type = typeof(Thumb))]
    [TemplatePart(Name = PART_UPBUTTON_NAME, Type = typeof(RepeatButton))]
    [TemplatePart(Name = PART_DOWNBUTTON_NAME, Type = typeof(RepeatButton))]

    public class IntNumericTextBox : Control
    {

        #region Private Instance Data

        /// <summary>
        /// Names the template must give its parts; a missing part is skipped in OnApplyTemplate and
        /// its feature is simply not wired.
        /// </summary>
        private const string PART_TEXTBOX_NAME = "PART_TextBox";
        private const string PART_THUMB_NAME = "PART_Thumb";
        private const string PART_UPBUTTON_NAME = "PART_UpButton";
        private const string PART_DOWNBUTTON_NAME = "PART_DownButton";

        /// <summary>
        /// References to the template parts, set in OnApplyTemplate; textBox stays null until then,
        /// so the property callbacks check it before rebuilding the binding.
        /// </summary>
        private Thumb thumb;
        private TextBox textBox;
        private RepeatButton upButton;
        private RepeatButton downButton;
        /// <summary>
        /// Drag state: dragDidMove tells a click from a drag, and dragStartPoint holds the mouse
        /// position of the previous DragDelta rather than of the drag start, since each delta
        /// resets it.
        /// </summary>
        private bool dragDidMove;
        private int dragStartValue;
        private Point dragStartPoint;
        /// <summary>
        /// Kept in fields because Converter and ConverterParameter are set-only and are copied into
        /// each new binding by UpdateTextBoxBinding.
        /// </summary>
        private IValueConverter converter;
        private object converterParameter;
        #endregion

        #region Routed Event Definitions
        // Register a custom routed event using the Bubble routing strategy.
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<int>),
            typeof(IntNumericTextBox));

        /// <summary>
        /// CLR wrapper over the routed event, so handlers can be attached in code or XAML; the
        /// event bubbles to ancestors.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        #endregion

        #region Binding Dependency Property Definitions
        /// <summary>
        /// The trigger is read only when the TextBox binding is rebuilt. Changing it later has no
        /// effect until the format, a limit, the converter or ValidateTextBoxValue changes, or the template is
        /// reapplied.
        /// </summary>
        public static readonly DependencyProperty TextBoxUpdateSourceTriggerProperty =
         DependencyProperty.Register("TextBoxUpdateSourceTrigger",
         typeof(UpdateSourceTrigger),
         typeof(IntNumericTextBox),
         new PropertyMetadata(UpdateSourceTrigger.PropertyChanged));

        /// <summary>
        /// UpdateSourceTrigger setting of internal TextBox
        /// </summary>
        public UpdateSourceTrigger TextBoxUpdateSourceTrigger
        {
            get
            {
                return (UpdateSourceTrigger)this.GetValue(TextBoxUpdateSourceTriggerProperty);
            }

            set
            {
                this.SetValue(TextBoxUpdateSourceTriggerProperty, value);
            }
        }

        /// <summary>
        /// Inherits lets descendant elements read the same Value, and BindsTwoWayByDefault makes a
        /// binding on Value write back to its source without Mode being set.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
            typeof(int),
            typeof(IntNumericTextBox),
            new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.AffectsMeasure |
                FrameworkPropertyMetadataOptions.AffectsRender |
                FrameworkPropertyMetadataOptions.Inherits |
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(OnValueChanged)));

        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            set
            {
                this.SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// The default is int.MinValue here and int.MaxValue for MaxValue, so an unset limit does
        /// not restrict. Both limits rebuild the TextBox binding because the validation rule holds
        /// copies of them.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
           DependencyProperty.Register("MinValue",
           typeof(int),
           typeof(IntNumericTextBox),
           new PropertyMetadata(int.MinValue, OnMinMaxValueChanged));

        public int MinValue
        {
            get
            {
                return (int)GetValue(MinValueProperty);
            }
            set
            {
                this.SetValue(MinValueProperty, value);
            }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
            typeof(int),
            typeof(IntNumericTextBox),
            new PropertyMetadata(int.MaxValue, OnMinMaxValueChanged));

        public int MaxValue
        {
            get
            {
                return (int)GetValue(MaxValueProperty);
            }
            set
            {
                this.SetValue(MaxValueProperty, value);
            }
        }

        /// <summary>
        /// Copied into the validation rule's CheckBounds each time the binding is built.
        /// </summary>
        public static readonly DependencyProperty ValidateTextBoxValueProperty =
            DependencyProperty.Register("ValidateTextBoxValue",
            typeof(bool),
            typeof(IntNumericTextBox),
            new FrameworkPropertyMetadata(true, OnValidateTextBoxValueChanged));

        /// <summary>
        /// Used as the binding StringFormat; the default pads to two digits, so 5 shows as 05 and
        /// -5 as -05.
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty =
            DependencyProperty.Register("NumberFormat",
            typeof(string),
            typeof(IntNumericTextBox),
            new FrameworkPropertyMetadata("{0:00}", OnNumberFormatChanged));

        /// <summary>
        /// Value change per pixel of mouse movement while dragging, before the Shift or Ctrl
        /// multiplier is applied.
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty =
            DependencyProperty.Register("Sensitivity",
            typeof(int),
            typeof(IntNumericTextBox),
            new PropertyMetadata(1));

        public static readonly DependencyProperty DragModeProperty =
            DependencyProperty.Register("DragMode",
            typeof(DragMode),
            typeof(IntNumericTextBox),
            new PropertyMetadata(DragMode.Horizontal));

        /// <summary>
        /// No metadata is given, so it defaults to false; it is true between DragStarted and
        /// DragCompleted so templates or bindings can react to a drag.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty =
           DependencyProperty.Register("IsDragging",
           typeof(bool),
           typeof(IntNumericTextBox));
        #endregion

        #region Binding Dependency Properties

        /// <summary>
        /// The number format to be displayed.
        /// </summary>
        public string NumberFormat
        {
            get
            {
                return (string)GetValue(NumberFormatProperty);
            }
            set

            {
                this.SetValue(NumberFormatProperty, value);
            }
        }

        /// <summary>
        /// Sensitivity/speed of dragging. Multiply by this amount
        /// </summary>
        public int Sensitivity
        {
            get
            {
                return (int)GetValue(SensitivityProperty);
            }
            set

            {
                this.SetValue(SensitivityProperty, value);
            }
        }

        /// <summary>
        /// Drag direction supported
        /// </summary>
        public DragMode DragMode
        {
            get
            {
                return (DragMode)GetValue(DragModeProperty);
            }
            set
            {
                this.SetValue(DragModeProperty, value);
            }
        }

        public bool IsDragging
        {
            get
            {
                return (bool)GetValue(IsDraggingProperty);
            }

            set
            {
                this.SetValue(IsDraggingProperty, value);
            }
        }



        /// <summary>
        /// Set-only: stores the converter for the TextBox binding and, once the template is
        /// applied, rebuilds the binding so it takes effect at once.
        /// </summary>
        public IValueConverter Converter
        {
            set
            {
                this.converter = value;
                if (this.textBox != null)
                {
                    this.UpdateTextBoxBinding();
                }
            }
        }

        /// <summary>
        /// Handled like Converter; the parameter is passed to the converter by each rebuilt
        /// binding.
        /// </summary>
        public object ConverterParameter
        {
            set
            {
                this.converterParameter = value;
                if (this.textBox != null)
                {
                    this.UpdateTextBoxBinding();
                }
            }
        }

        /// <summary>
        /// Reads validation errors on this control itself, not on the inner TextBox, whose errors
        /// OnTextBoxLostFocus checks separately.
        /// </summary>
        public bool HasValidationError
        {
            get
            {
                return Validation.GetHasError(this);
            }

        }

        public bool ValidateTextBoxValue
        {
            get
            {
                return (bool)GetValue(ValidateTextBoxValueProperty);
            }
            set
            {
                this.SetValue(ValidateTextBoxValueProperty, value);
            }
        }
        #endregion

        #region Static Callback Methods
        /// <summary>
        /// Raise Value Changed Event
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            IntNumericTextBox intTextBox = (IntNumericTextBox)o;

            // ValueChanged is skipped while the control reports a validation error, but the new
            // Value is still stored.
            if (!intTextBox.HasValidationError)
            {
                RoutedPropertyChangedEventArgs<int> arg = new RoutedPropertyChangedEventArgs<int>((int)e.OldValue, (int)e.NewValue, IntNumericTextBox.ValueChangedEvent);
                intTextBox.RaiseEvent(arg);
            }
        }

        private static void OnValidateTextBoxValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            IntNumericTextBox ctrl = (IntNumericTextBox)o;
            if (ctrl.textBox != null)
            {
                ctrl.UpdateTextBoxBinding();
            }
        }

        private static void OnNumberFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntNumericTextBox ctrl = d as IntNumericTextBox;
            if (ctrl == null)
            {
                return;
            }

            if (ctrl.textBox != null)
            {
                ctrl.UpdateTextBoxBinding();
            }
        }
        #endregion
        /// <summary>
        /// Points the default style key at this type so the control takes its template from the
        /// theme style keyed by IntNumericTextBox.
        /// </summary>
        static IntNumericTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntNumericTextBox), new FrameworkPropertyMetadata(typeof(IntNumericTextBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The control itself is not focusable, so keyboard focus lands on the inner TextBox
            // instead of the outer control.
            this.Focusable = false;
            this.thumb = this.Template.FindName(PART_THUMB_NAME, this) as Thumb;
            if (this.thumb != null)
            {
                // Thumb drag events drive mouse changes of Value through OnDragStarted,
                // OnDragDelta and OnDragCompleted.
                this.thumb.DragStarted += this.OnDragStarted;
                this.thumb.DragDelta += this.OnDragDelta;
                this.thumb.DragCompleted += this.OnDragCompleted;
            }

            this.textBox = this.Template.FindName(PART_TEXTBOX_NAME, this) as TextBox;
            if (this.textBox != null)
            {
                this.textBox.LostFocus += this.OnTextBoxLostFocus;
                this.textBox.GotFocus += this.OnTextBoxGotFocus;
                this.textBox.KeyUp += this.OnTextBoxKeyUp;
                // Built here because textBox was null when earlier property changes happened, so
                // their callbacks skipped the rebuild.
                this.UpdateTextBoxBinding();
            }

            this.upButton = this.Template.FindName(PART_UPBUTTON_NAME, this) as RepeatButton;
            if (this.upButton != null)
            {
                // A RepeatButton raises Click repeatedly while held, so holding it keeps stepping
                // Value.
                this.upButton.Click += (s, e) => this.OnIncrement();
            }

            this.downButton = this.Template.FindName(PART_DOWNBUTTON_NAME, this) as RepeatButton;
            if (this.downButton != null)
            {
                this.downButton.Click += (s, e) => this.OnDecrement();
            }
        }

        public void SelectAll()
        {
            // Needs the template applied, since textBox is null before that.
            this.textBox.SelectAll();
        }

        #region Event handlers
        public void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // The first delta of a drag marks the start of an edit; a press without movement never
            // reaches here, so no edit event is raised for it.
            if (!this.dragDidMove)
            {
                this.RaiseEvent(new RoutedEventArgs(ControlEvents.BeganEditingEvent));
            }

            // Sensitivity
            double multiplier = 1.0;
            // Shift takes precedence over Ctrl when both are held.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                multiplier = 5.0;
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                multiplier = 0.5;
            }

            // Get value delta
            Point p = Mouse.GetPosition(this);
            // Starts from the current Value and adds only the movement since the previous delta.
            // Example: Horizontal mode, Sensitivity 2, Shift held, mouse 3 px right of the last
            // point gives 3 * 2 * 5 = 30 added. The int cast drops fractions, so with Ctrl a 1 px
            // step gives 0.5 and adds 0.
            int change = Value;

            if (this.DragMode == DragMode.Both || this.DragMode == DragMode.Horizontal)
            {
                change += (int)((p.X - this.dragStartPoint.X) * Sensitivity * multiplier); //drag to the right increases, to the left subtracts
            }

            if (this.DragMode == DragMode.Both || this.DragMode == DragMode.Vertical)
            {
                // Screen Y grows downward, so the Y delta is subtracted: a move 4 px up gives a
                // delta of -4 and raises Value by 4 times the factors.
                change -= (int)((p.Y - this.dragStartPoint.Y) * Sensitivity * multiplier); //drag up increments
            }

            // Enforce minimum/maximum
            change = Math.Max(change, this.MinValue);
            // Max then Min keeps the result in range when MinValue <= MaxValue; if MinValue
            // exceeds MaxValue, MaxValue wins.
            change = Math.Min(change, this.MaxValue);

            // Update value
            this.Value = change;

            // Update mouse position
            this.dragStartPoint = Mouse.GetPosition(this);
            // The reference point moves to the current position, so the next delta adds only new
            // movement and not the total since the drag began.
            this.dragDidMove = true;
            e.Handled = true;
        }

        public void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            // Initialize data
            this.dragDidMove = false;
            // Reset for each drag so OnDragDelta can raise BeganEditing on the first movement and
            // OnDragCompleted can tell a click from a drag.
            this.IsDragging = true;
            this.dragStartValue = this.Value;

            // Initialize mouse position
            this.dragStartPoint = Mouse.GetPosition(this);
        }

        public void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            this.IsDragging = false;

            // A press and release without movement counts as a click: the TextBox gets focus for
            // typing and the Thumb is hidden so it no longer covers the text. OnTextBoxLostFocus
            // shows the Thumb again.
            if (!this.dragDidMove)
            {
                //Allow user to enter text
                this.textBox.Focus();
                this.thumb.Visibility = Visibility.Hidden;
            }
            else
            {
                // Pairs with the BeganEditing raised on the first delta of the same drag.
                this.RaiseEvent(new RoutedEventArgs(ControlEvents.EndedEditingEvent));
            }
        }

        public void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets typed input replace the old number.
            this.textBox.SelectAll();
        }

        public void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (this.thumb != null)
            {
                this.thumb.Visibility = Visibility.Visible;
            }
            if (this.textBox != null)
            {
                // Reset value if text had invalid value
                if (Validation.GetHasError(this.textBox))
                {
                    // Rejected text would otherwise stay in the box; it is replaced by the last
                    // accepted Value, written with int.ToString rather than NumberFormat.
                    this.textBox.Text = this.Value.ToString();
                }
            }
        }

        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Move Keyboard Focus off of the textbox
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next element, which fires LostFocus; with
                // TextBoxUpdateSourceTrigger set to LostFocus, that also commits the typed text.
                this.textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void OnIncrement()
        {
            // Set increment size
            int increment = 1;
            // Ctrl held while clicking makes the step 10. Example: Value 95 with MaxValue 100
            // gives 105, which is clamped to 100.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                increment = 10;
            }

            // Enforce minimum/maximum
            int change = this.Value + increment;
            change = Math.Max(change, this.MinValue);
            change = Math.Min(change, this.MaxValue);

            this.Value = change;
        }

        private void OnDecrement()
        {
            // Set decrement size
            int decrement = 1;
            // Mirrors OnIncrement. Example: Value 3, MinValue 0 and Ctrl held gives -7, which is
            // clamped to 0.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                decrement = 10;
            }

            // Enforce minimum/maximum
            int change = this.Value - decrement;
            change = Math.Max(change, this.MinValue);
            change = Math.Min(change, this.MaxValue);

            this.Value = change;
        }

        private static void OnMinMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The validation rule captured the old limits, so the binding is rebuilt with the new
            // ones.
            if (((IntNumericTextBox)d).textBox != null)
            {
                ((IntNumericTextBox)d).UpdateTextBoxBinding();
            }
        }
        #endregion

        /// <summary>
        /// Replaces the Text binding of the TextBox with one built from the current format,
        /// trigger, limits, converter and validation flag. Requires textBox to be set.
        /// </summary>
        private void UpdateTextBoxBinding()
        {
            // Bind display text
            Binding binding = new Binding("Value")
            {
                Source = this,
                StringFormat = this.NumberFormat,
                UpdateSourceTrigger = this.TextBoxUpdateSourceTrigger,
                Converter = this.converter,
                ConverterParameter = this.converterParameter
            };
            // The rule receives copies of the current limits, and CheckBounds comes from
            // ValidateTextBoxValue.
            var intStringValidationRule = new IntStringValidationRule(this.MinValue, this.MaxValue);
            intStringValidationRule.CheckBounds = this.ValidateTextBoxValue;
            binding.ValidationRules.Add(intStringValidationRule);
            // SetBinding replaces any previous Text binding, so repeated calls do not pile up
            // validation rules.
            this.textBox.SetBinding(TextBox.TextProperty, binding);
        }
    }
}
