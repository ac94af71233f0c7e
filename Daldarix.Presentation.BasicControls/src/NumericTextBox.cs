/*
 * Provides a WPF control for editing a double `Value` in three ways: typing into a templated text
 * box, dragging a thumb to scrub the number, or clicking up and down repeat buttons.
 * `OnApplyTemplate` looks up the optional template parts, wires their events and builds the text
 * box binding. `UpdateTextBoxBinding` rebuilds that binding, with its format, converter and a
 * `NumberStringValidationRule`, when the format, a bound, the validation flag, the converter or
 * the converter parameter changes. Dragging and button steps clamp to `MinValue`..`MaxValue`
 * before writing `Value`. The change callback for `Value` raises the bubbling `ValueChanged` event
 * unless the text box holds a validation error. A thumb click without movement hides the thumb and
 * focuses the text box, and losing focus shows the thumb again.
 */
using Daldarix.Common.Base.General;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Daldarix.Presentation.BasicControls.Multi;

namespace Daldarix.Presentation.BasicControls
{
    [TemplatePart(Name = PART_TEXTBOX_NAME, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_THUMB_NAME, Type = typeof(Thumb))]
    [TemplatePart(Name = PART_UPBUTTON_NAME, Type = typeof(RepeatButton))]
    [TemplatePart(Name = PART_DOWNBUTTON_NAME, Type = typeof(RepeatButton))]
    public partial class NumericTextBox : Control
    {
        /// <summary>
        /// Names of the template parts; a template may leave any of them out, which leaves the
        /// matching field null and its feature unwired.
        /// </summary>
        private const string PART_TEXTBOX_NAME = "PART_TextBox";
        private const string PART_THUMB_NAME = "PART_Thumb";
        private const string PART_UPBUTTON_NAME = "PART_UpButton";
        private const string PART_DOWNBUTTON_NAME = "PART_DownButton";

        /// <summary>
        /// Bubbling event raised from `OnValueChanged` with the old and new doubles.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged",
                                             RoutingStrategy.Bubble,
                                             typeof(RoutedPropertyChangedEventHandler<double>),
                                             typeof(NumericTextBox));

        /// <summary>
        /// Defaults to 0.0 and binds two-way by default, so bound sources receive drag, step and
        /// typed changes; there is no coercion, so a value set directly is stored even outside
        /// `MinValue`..`MaxValue`.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value",
                                        typeof(double),
                                        typeof(NumericTextBox),
                                        new FrameworkPropertyMetadata(0.0,
                                                                      FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                      FrameworkPropertyMetadataOptions.AffectsRender |
                                                                      FrameworkPropertyMetadataOptions.Inherits |
                                                                      FrameworkPropertyMetadataOptions.
                                                                          BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Defaults to `double.MinValue`; changing either bound only rebuilds the text box binding
        /// so the validation rule sees the new range, and the current `Value` is not re-clamped.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue",
                                        typeof(double),
                                        typeof(NumericTextBox),
                                        new PropertyMetadata(double.MinValue, OnMinMaxValueChanged));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue",
                                        typeof(double),
                                        typeof(NumericTextBox),
                                        new PropertyMetadata(double.MaxValue, OnMinMaxValueChanged));

        /// <summary>
        /// Becomes the validation rule's `CheckBounds` on the next binding rebuild, which its
        /// change callback triggers.
        /// </summary>
        public static readonly DependencyProperty ValidateTextBoxValueProperty =
            DependencyProperty.Register("ValidateTextBoxValue",
                                        typeof(bool),
                                        typeof(NumericTextBox),
                                        new FrameworkPropertyMetadata(true,
                                                                      OnValidateTextBoxValueChanged));

        /// <summary>
        /// Used as the binding's `StringFormat`; the default `{0:f2}` shows two decimals, so
        /// 3.14159 is displayed as "3.14".
        /// </summary>
        public static readonly DependencyProperty NumberFormatProperty =
            DependencyProperty.Register("NumberFormat",
                                        typeof(string),
                                        typeof(NumericTextBox),
                                        new FrameworkPropertyMetadata("{0:f2}",
                                                                      OnNumberFormatChanged));

        /// <summary>
        /// Value change per pixel of drag before the modifier multiplier; with the default 0.01, a
        /// 50-pixel move to the right adds 0.5.
        /// </summary>
        public static readonly DependencyProperty SensitivityProperty =
            DependencyProperty.Register("Sensitivity",
                                        typeof(double),
                                        typeof(NumericTextBox),
                                        new PropertyMetadata(0.01));

        public static readonly DependencyProperty DragModeProperty =
            DependencyProperty.Register("DragMode",
                                        typeof(DragMode),
                                        typeof(NumericTextBox),
                                        new PropertyMetadata(DragMode.Horizontal));

        /// <summary>
        /// True from `OnDragStarted` until `OnDragCompleted`; it is registered without metadata, so
        /// it starts as false.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty =
            DependencyProperty.Register("IsDragging",
                                        typeof(bool),
                                        typeof(NumericTextBox)
                );

        /// <summary>
        /// Copied into the binding only when it is rebuilt, and changing it does not trigger a
        /// rebuild by itself; with the default `PropertyChanged`, each edit that passes validation
        /// writes `Value`.
        /// </summary>
        public static readonly DependencyProperty UpdateSourceTriggerProperty =
            DependencyProperty.Register(nameof(UpdateSourceTrigger),
                                        typeof(UpdateSourceTrigger),
                                        typeof(NumericTextBox),
                                        new PropertyMetadata(UpdateSourceTrigger.PropertyChanged));
        /// <summary>
        /// Passed to the validation rule at rebuild time only; changing it does not rebuild the
        /// binding.
        /// </summary>
        public static readonly DependencyProperty ValidationSettingProperty =
            DependencyProperty.Register(nameof(ValidationSetting),
                                        typeof(NumberValidationSetting),
                                        typeof(NumericTextBox),
                                        new PropertyMetadata(NumberValidationSetting.Default));
        private Thumb thumb;
        private TextBox textBox;
        /// <summary>
        /// Kept because `Converter` and `ConverterParameter` are write-only, and every rebuild of
        /// the binding needs them again.
        /// </summary>
        private IValueConverter converter;
        private object converterParameter;
        private RepeatButton upButton;
        private RepeatButton downButton;
        /// <summary>
        /// Tells a plain click on the thumb from a real drag: it is cleared in `OnDragStarted` and
        /// set by the first `OnDragDelta`.
        /// </summary>
        private bool dragDidMove;
        /// <summary>
        /// Mouse position relative to this control at the last delta, so each delta adds only the
        /// movement since the previous one.
        /// </summary>
        private Point dragStartPoint;

        static NumericTextBox()
        {
            // Keys the default style on this type so the theme's style supplies the template with
            // the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericTextBox),
                                                     new FrameworkPropertyMetadata(typeof(NumericTextBox)));
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add
            {
                AddHandler(ValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(ValueChangedEvent, value);
            }
        }

        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public double MinValue
        {
            get
            {
                return (double)GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        public double MaxValue
        {
            get
            {
                return (double)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        public string NumberFormat
        {
            get
            {
                return (string)GetValue(NumberFormatProperty);
            }
            set
            {
                SetValue(NumberFormatProperty, value);
            }
        }

        public double Sensitivity
        {
            get
            {
                return (double)GetValue(SensitivityProperty);
            }
            set
            {
                SetValue(SensitivityProperty, value);
            }
        }

        public DragMode DragMode
        {
            get
            {
                return (DragMode)GetValue(DragModeProperty);
            }
            set
            {
                SetValue(DragModeProperty, value);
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
                SetValue(IsDraggingProperty, value);
            }
        }

        /// <summary>
        /// Write-only; the value is kept for the text box's binding, which is rebuilt with it.
        /// </summary>
        public IValueConverter Converter
        {
            set
            {
                converter = value;
                UpdateTextBoxBinding();
            }
        }

        public object ConverterParameter
        {
            set
            {
                converterParameter = value;
                UpdateTextBoxBinding();
            }
        }

        /// <summary>
        /// Reads the validation state of the template text box; it is false before a template is
        /// applied and is used to hold back `ValueChanged` and to toggle the ancestor's tooltip.
        /// </summary>
        public bool HasValidationError
        {
            get
            {
                var textBox = GetTemplateChild(PART_TEXTBOX_NAME);
                return textBox != null && Validation.GetHasError(textBox);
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
                SetValue(ValidateTextBoxValueProperty, value);
            }
        }

        public UpdateSourceTrigger UpdateSourceTrigger
        {
            get
            {
                return (UpdateSourceTrigger)GetValue(UpdateSourceTriggerProperty);
            }
            set
            {
                SetValue(UpdateSourceTriggerProperty, value);
            }
        }

        public NumberValidationSetting ValidationSetting
        {
            get
            {
                return (NumberValidationSetting)GetValue(ValidationSettingProperty);
            }
            set
            {
                SetValue(ValidationSettingProperty, value);
            }
        }

        /// <summary>
        /// `Value` has already changed here; only the event is withheld while the text box shows
        /// invalid input.
        /// </summary>
        private static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var slider = (NumericTextBox)o;
            if (!slider.HasValidationError)
            {
                var args = new RoutedPropertyChangedEventArgs<double>((double)e.OldValue,
                                                                      (double)e.NewValue,
                                                                      ValueChangedEvent);
                slider.RaiseEvent(args);
            }
        }

        /// <summary>
        /// Before the template is applied there is no text box; `OnApplyTemplate` builds the
        /// binding with the current setting later.
        /// </summary>
        private static void OnValidateTextBoxValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var p = (NumericTextBox)o;
            TextBox t = p.textBox;
            if (t != null)
            {
                p.UpdateTextBoxBinding();
            }
        }

        private static void OnNumberFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is NumericTextBox slider))
            {
                return;
            }

            // if textBox is present update the binding because NumberFormat changed
            if (slider.textBox != null)
            {
                slider.UpdateTextBoxBinding();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The control itself cannot take focus, so keyboard input goes through the inner text
            // box.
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
                // Property changes made before the template existed skipped the binding because
                // the text box was null, so it is built here with their current values.
                UpdateTextBoxBinding();
            }

            upButton = Template.FindName(PART_UPBUTTON_NAME, this) as RepeatButton;
            if (upButton != null)
            {
                upButton.Click += (s, e) => OnIncrement();
            }

            downButton = Template.FindName(PART_DOWNBUTTON_NAME, this) as RepeatButton;
            if (downButton != null)
            {
                downButton.Click += (s, e) => OnDecrement();
            }
        }

        /// <summary>
        /// Dereferences the template text box, so it needs an applied template that contains
        /// `PART_TextBox`.
        /// </summary>
        public void SelectAll()
        {
            textBox.SelectAll();
        }

        /// <summary>
        /// Moves `Value` by the mouse travel since the last delta, times `Sensitivity` and a
        /// modifier multiplier. For example, with `Sensitivity` 0.01, Shift held, `DragMode.Both`,
        /// 20 px right and 5 px down, the change is +20·0.01·10 = +2 and then −5·0.01·10 = −0.5, a
        /// net +1.5. Dragging upward increases the value because screen Y grows downward.
        /// </summary>
        public void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only the first delta of a drag raises `BeganEditing`, so a plain click raises
            // neither `BeganEditing` nor `EndedEditing`.
            if (!dragDidMove)
            {
                RaiseEvent(new RoutedEventArgs(ControlEvents.BeganEditingEvent));
            }

            double multiplier = 1.0;
            // Only left Shift with left Ctrl gives ×100; any other Shift gives ×10, and Ctrl alone
            // gives ×0.1.
            if (Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                multiplier = 100.0;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                multiplier = 10.0;
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                multiplier = 0.1;
            }

            Point p = Mouse.GetPosition(this);
            double v = Value;

            if (DragMode == DragMode.Both || DragMode == DragMode.Horizontal)
            {
                v = v + (p.X - dragStartPoint.X) * Sensitivity * multiplier;
            }

            if (DragMode == DragMode.Both || DragMode == DragMode.Vertical)
            {
                v = v - (p.Y - dragStartPoint.Y) * Sensitivity * multiplier;
            }

            v = Math.Max(v, MinValue);
            v = Math.Min(v, MaxValue);
            Value = v;

            // Resetting the reference point makes the next delta incremental instead of measuring
            // again from where the drag began.
            dragStartPoint = Mouse.GetPosition(this);
            dragDidMove = true;
            e.Handled = true;
        }

        public void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            dragDidMove = false;
            IsDragging = true;
            dragStartPoint = Mouse.GetPosition(this);
        }

        /// <summary>
        /// A release without movement counts as a click: it focuses the text box and hides the
        /// thumb so typing can start; `OnTextBoxLostFocus` shows the thumb again. `EndedEditing` is
        /// raised only after a real drag, pairing it with `BeganEditing`.
        /// </summary>
        public void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;

            if (!dragDidMove)
            {
                textBox.Focus();
                thumb.Visibility = Visibility.Hidden;
                return;
            }

            RaiseEvent(new RoutedEventArgs(ControlEvents.EndedEditingEvent));
        }

        public void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            textBox.SelectAll();
        }

        /// <summary>
        /// Commits the typed text on focus loss even when the trigger is not `PropertyChanged`,
        /// enables the tooltip of a `LabeledTextAndSlider` ancestor only when the input is valid,
        /// and restores the thumb.
        /// </summary>
        public void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // The sender is the template text box, whose `Text` binding is pushed to `Value` here.
            BindingExpression bindingExpression = ((Control)sender).GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
            LabeledTextAndSlider visualAncestor = this.GetVisualAncestor<LabeledTextAndSlider>();
            if (visualAncestor != null)
            {
                ToolTipService.SetIsEnabled(visualAncestor, !HasValidationError);
            }
            if (thumb != null)
            {
                thumb.Visibility = Visibility.Visible;
            }
            // After a rejected entry the text is overwritten with the current `Value`, so the box
            // again shows the last accepted number.
            if (textBox != null && Validation.GetHasError(textBox))
            {
                textBox.Text = Value.ToString();
            }
        }

        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus onward, which runs `OnTextBoxLostFocus` and commits the entry.
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else
            {
                // A comma becomes a dot only when the text has no dot, so "1,5" becomes "1.5"
                // while "1.000,5" is left as it is.
                if (!string.IsNullOrEmpty(textBox.Text) && textBox.Text.Contains(",") && !textBox.Text.Contains("."))
                {
                    int caretIndex = textBox.CaretIndex;
                    textBox.Text = textBox.Text.Replace(",", ".");
                    // Setting `Text` moves the caret, and since the replacement keeps the length,
                    // the old index is still valid.
                    textBox.CaretIndex = caretIndex;
                }
            }
        }

        /// <summary>
        /// Ctrl takes precedence over Shift, and the result is clamped; for example, with `Value`
        /// 9.5, `MaxValue` 10 and Shift held, 19.5 is clamped to 10.
        /// </summary>
        private void OnIncrement()
        {
            double step = 1.0;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                step = 0.1;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                step = 10.0;
            }
            double newValue = Value + step;
            newValue = Math.Max(newValue, MinValue);
            newValue = Math.Min(newValue, MaxValue);
            Value = newValue;
        }

        /// <summary>
        /// Mirrors `OnIncrement` with the step subtracted; with `Value` 0.05, `MinValue` 0 and Ctrl
        /// held, −0.05 is clamped to 0.
        /// </summary>
        private void OnDecrement()
        {
            double step = 1.0;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                step = 0.1;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                step = 10.0;
            }
            double newValue = Value - step;
            newValue = Math.Max(newValue, MinValue);
            newValue = Math.Min(newValue, MaxValue);
            Value = newValue;
        }

        /// <summary>
        /// Builds a fresh `Text` binding to this control's `Value`; the validation rule captures
        /// the bounds and settings as they are at this moment, which is why changes to them call
        /// this method.
        /// </summary>
        private void UpdateTextBoxBinding()
        {
            if (textBox == null)
            {
                return;
            }
            var binding =
                new Binding(nameof(Value))
                {
                    Source = this,
                    StringFormat = NumberFormat,
                    UpdateSourceTrigger = UpdateSourceTrigger,
                    Converter = converter,
                    ConverterParameter = converterParameter
                };
            var numberStringValidationRule = new NumberStringValidationRule(MinValue, MaxValue)
            {
                CheckBounds = ValidateTextBoxValue,
                ValidationSetting = ValidationSetting,
            };
            binding.ValidationRules.Add(numberStringValidationRule);

            // `SetBinding` replaces any earlier binding on `Text`, so the last rebuild wins.
            textBox.SetBinding(TextBox.TextProperty, binding);
        }

        private static void OnMinMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericTextBox)d).UpdateTextBoxBinding();
        }
    }
}
