/*
 * Serves as the base for a content control that shows a popup controlled by a toggle button.
 * `OnApplyTemplate` takes the popup from the template or, if the template has none, from the
 * overridable `CreateNewPopup`. It hooks the popup's `Opened` and `Closed` events to virtual no-op
 * handlers for subclasses. It also wires an optional close button that closes the popup and
 * unchecks the toggle. Escape closes an open popup, and losing focus unchecks the toggle through
 * `SetChecked`.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Daldarix.Presentation.BasicControls
{
    [TemplatePart(Name = PART_POPUP_NAME, Type = typeof(Popup))]
    [TemplatePart(Name = PART_CLOSEBUTTON_NAME, Type = typeof(Button))]
    [TemplatePart(Name = PART_TOGGLEBUTTON_NAME, Type = typeof(ToggleButton))]
    public abstract class PopupButton : ContentControl
    {
        protected const string PART_POPUP_NAME = "PART_Popup";
        protected const string PART_CLOSEBUTTON_NAME = "PART_CloseButton";
        protected const string PART_TOGGLEBUTTON_NAME = "PART_ToggleButton";
        private Popup _popup;
        private ToggleButton _toggleButton;

        protected Popup Popup
        {
            get { return _popup; }
        }

        public bool PopupIsOpen
        {
            get { return Popup != null && Popup.IsOpen; }
        }

        protected ToggleButton ToggleButton
        {
            get { return _toggleButton; }
            set { _toggleButton = value; }
        }

        public override void OnApplyTemplate()
        {
            // Falls back to `CreateNewPopup` when the template has no popup, so `Popup` is
            // non-null once the template is applied.
            _popup = this.Template.FindName(PART_POPUP_NAME, this) as Popup;
            if (_popup == null)
                _popup = CreateNewPopup();

            Popup.Opened += PopupOpened;
            Popup.Closed += PopupClosed;

            var closeButton = this.Template.FindName(PART_CLOSEBUTTON_NAME, this) as Button;
            if (closeButton != null)
                closeButton.Click += (a, b) =>
                {
                    Popup.IsOpen = false;
                    SetChecked(false);
                };

            ToggleButton = this.Template.FindName(PART_TOGGLEBUTTON_NAME, this) as ToggleButton;
            // The toggle button part is mandatory; `SetChecked` dereferences it without a check.
            if (ToggleButton == null)
                throw new ArgumentException("Cannot find template part " + PART_TOGGLEBUTTON_NAME);

            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape is consumed only while the popup is open, and any other key or state goes to
            // the base handling; `Popup` must already be set by `OnApplyTemplate`.
            if (e.Key == Key.Escape && Popup.IsOpen)
            {
                Popup.IsOpen = false;
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            SetChecked(false);
        }

        /// <summary>
        /// Virtual so subclasses can change how checking happens.
        /// </summary>
        protected virtual void SetChecked(bool value)
        {
            ToggleButton.IsChecked = value;
        }

        protected virtual void PopupOpened(object sender, EventArgs e)
        {
        }

        protected virtual void PopupClosed(object sender, EventArgs e)
        {
        }

        protected virtual Popup CreateNewPopup()
        {
            return new Popup();
        }
    }
}
