/*
 * Restricts a labeled text box to hexadecimal digits and pads short entries to six characters.
 * Typed text, the space key and pasted data are each filtered before they reach the inner text
 * box; losing focus pads the result with zeros on the right. Pressing Return pushes the text to
 * its binding source and moves focus onward. Changing BindsOnPropertyChanged rebuilds the inner
 * Text binding so that the source updates either on every keystroke or with the default trigger.
 * Keyboard focus arriving on the control itself is redirected to the inner text box with all of
 * its text selected.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace Daldarix.Presentation.BasicControls.Multi
{
    /// <summary>
    /// Interaction logic for LabeledHexidecimalTextBox.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Text", Type = typeof(TextBox))]
    public partial class LabeledHexidecimalTextBox : LabeledControl
    {
        /// <summary>
        /// Matches any single character outside 0-9, a-f and A-F; one match anywhere is enough to
        /// reject the whole input.
        /// </summary>
        private string mInvalidCharPattern = "[^0-9a-fA-F]";

        public LabeledHexidecimalTextBox()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which assigns the named inner text box that the
            // paste handler is attached to.
            AddPastingHandlerEvent();
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default with an empty-string default, so a binding on Text both reads
        /// and writes the source without naming a mode.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            TextBox.TextProperty.AddOwner(typeof(LabeledHexidecimalTextBox),
                new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public void AddPastingHandlerEvent()
        {
            DataObject.AddPastingHandler(PART_LabeledHexidecimalTextBox, new DataObjectPastingEventHandler(TextBoxPasting));
        }

        private void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Force the text box to 6 HEX characters
            var textBox = (TextBox) sender;
            // Pads on the right: "1F" becomes "1F0000". Text already six characters or longer is
            // left unchanged, so the result is at least, not exactly, six characters.
            var colorText = textBox.Text;
            var colorTextLength = colorText.Length;
            var pad = '0';

            if (colorTextLength < 6)
                textBox.Text = colorText.PadRight(6, pad);
        }

        /// <summary>
        /// Space is blocked at the key level, separately from the character check done on text
        /// input.
        /// </summary>
        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Prevent whitespace
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void TextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Don't allow anything that isn't an HEX character/digit
            if (!ValidateTextInput(e.Text))
                e.Handled = true;
        }

        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Null out any command that attempts to paste anything that isn't an HEX character/digit
            var text = e.DataObject.GetData(DataFormats.Text) as string;

            // Clipboard data that is not text yields null from the as-cast, which
            // ValidateTextInput rejects, so such a paste is cancelled too.
            if (!ValidateTextInput(text))
                e.CancelCommand();
        }

        private bool ValidateTextInput(string aTextInput)
        {
            // An empty string has no invalid character, so it passes; only null fails here.
            if (aTextInput == null)
                return false;

            // Return 'false' if the pasted text is NOT A MATCH for what we allow
            return !Regex.Match(aTextInput, mInvalidCharPattern).Success;
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping) GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public static readonly DependencyProperty TextWrappingProperty =
            TextBox.TextWrappingProperty.AddOwner(typeof(LabeledHexidecimalTextBox));

        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            TextBoxBase.IsReadOnlyProperty.AddOwner(typeof(LabeledHexidecimalTextBox));

        public ScrollBarVisibility TextBoxHorizontalScrollBarVisibility
        {
            get { return (ScrollBarVisibility) GetValue(TextBoxHorizontalScrollBarVisibilityProperty); }
            set { SetValue(TextBoxHorizontalScrollBarVisibilityProperty, value); }
        }

        public static readonly DependencyProperty TextBoxHorizontalScrollBarVisibilityProperty =
            DependencyProperty.Register("TextBoxHorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(LabeledHexidecimalTextBox), new PropertyMetadata(ScrollBarVisibility.Disabled));

        public HorizontalAlignment TextBoxHorizontalAlignment
        {
            get { return (HorizontalAlignment) GetValue(TextBoxHorizontalAlignmentProperty); }
            set { SetValue(TextBoxHorizontalAlignmentProperty, value); }
        }

        public static readonly DependencyProperty TextBoxHorizontalAlignmentProperty =
            DependencyProperty.Register("TextBoxHorizontalAlignment", typeof(HorizontalAlignment), typeof(LabeledHexidecimalTextBox), new PropertyMetadata(HorizontalAlignment.Left));

        public bool BindsOnPropertyChanged
        {
            get { return (bool) GetValue(BindsOnPropertyChangedProperty); }
            set { SetValue(BindsOnPropertyChangedProperty, value); }
        }

        /// <summary>
        /// Defaults to false, meaning the inner binding uses the default update trigger until this
        /// is switched on.
        /// </summary>
        public static readonly DependencyProperty BindsOnPropertyChangedProperty =
            DependencyProperty.Register("BindsOnPropertyChanged", typeof(bool), typeof(LabeledHexidecimalTextBox), new PropertyMetadata(false, OnBindsOnPropertyChangedChanged));

        /// <summary>
        /// Static callback required by the metadata; it forwards to the instance overload below.
        /// </summary>
        static void OnBindsOnPropertyChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LabeledHexidecimalTextBox) d).OnBindsOnPropertyChangedChanged(e);
        }

        void OnBindsOnPropertyChangedChanged(DependencyPropertyChangedEventArgs e)
        {
            // Without an existing binding on the inner Text there is nothing to copy, so the
            // method returns and the setting has no effect.
            var b = BindingOperations.GetBinding(PART_LabeledHexidecimalTextBox, TextBox.TextProperty);

            if (b == null)
                return;

            var updateTrigger = (bool) e.NewValue;

            // Only Path, ElementName and Mode are carried over; any other setting on the old
            // binding is absent from the replacement.
            var newBinding = new Binding
            {
                Path          = b.Path,
                ElementName   = b.ElementName,
                Mode          = b.Mode,
                UpdateSourceTrigger = updateTrigger == false ? UpdateSourceTrigger.Default : UpdateSourceTrigger.PropertyChanged
            };

            // Replaces the old binding outright, because a Binding cannot be changed once it is in
            // use.
            PART_LabeledHexidecimalTextBox.SetBinding(TextBox.TextProperty, newBinding);
        }

        private void TextBoxOnKeyUp(object sender, KeyEventArgs e)
        {
            // Return commits the text to the source at once, whatever the trigger, then moves
            // focus to the next element.
            if (e.Key == Key.Return)
            {
                var b = PART_LabeledHexidecimalTextBox.GetBindingExpression(TextBox.TextProperty);
                if (b != null)
                    b.UpdateSource();

                PART_LabeledHexidecimalTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Moves focus into the inner text box and selects everything, so typing replaces the whole
        /// value.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // This is a workaround for people always clicking on the text box and expecting it to auto-select all, as it sensibly should.
            PART_LabeledHexidecimalTextBox.Focus();
            PART_LabeledHexidecimalTextBox.SelectAll();
        }
    }
}
