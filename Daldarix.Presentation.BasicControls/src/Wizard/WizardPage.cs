/*
 * Base for one step of a wizard hosted by WizardControl. Pages link to neighbours through
 * PreviousPage and NextPage, which the control walks to build its tabs, and reach the shared
 * buttons through ParentControl, set by WizardControl's constructor. The default Back and Next
 * handlers move ParentControl.CurrentPage along those links, Next running NextButtonCommand first;
 * Cancel, Apply and Reset do nothing unless overridden.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Daldarix.Presentation.BasicControls.Wizard
{
    /// <summary>
    /// A base class that defines a wizard page as having additional views in a
    /// wizard-like setup.
    /// </summary>
    public abstract class WizardPage : UserControl
    {
		/// <summary>
		/// Defaults to empty; a page with an empty identifier gets no tab but is still walked past.
		/// </summary>
		public static readonly DependencyProperty NavigationIdentifierProperty =
			DependencyProperty.Register("NavigationIdentifier", typeof(string), typeof(WizardPage), new PropertyMetadata(string.Empty));

		/// <summary>
		/// A non-null banner stops the control from building tabs while this page is shown.
		/// </summary>
		public static readonly DependencyProperty BannerImageProperty =
			DependencyProperty.Register("BannerImage", typeof(BitmapImage), typeof(WizardPage));

		/// <summary>
		/// Executed with the click's event args as its parameter before moving to NextPage.
		/// </summary>
		public ICommand NextButtonCommand
		{
			get => (ICommand)GetValue(NextButtonCommandProperty);
			set => SetValue(NextButtonCommandProperty, value);
		}

		public static readonly DependencyProperty NextButtonCommandProperty =
			DependencyProperty.Register("NextButtonCommand", typeof(ICommand), typeof(WizardPage));

		public ICommand ApplyButtonCommand
		{
			get => (ICommand)GetValue(ApplyButtonCommandProperty);
			set => SetValue(ApplyButtonCommandProperty, value);
		}

		public static readonly DependencyProperty ApplyButtonCommandProperty =
			DependencyProperty.Register("ApplyButtonCommand", typeof(ICommand), typeof(WizardPage));

		public string NavigationIdentifier
        {
            get => (string)GetValue(NavigationIdentifierProperty);
            set => SetValue(NavigationIdentifierProperty, value);
        }

        public BitmapImage BannerImage
        {
            get => (BitmapImage)GetValue(BannerImageProperty);
            set => SetValue(BannerImageProperty, value);
        }

		public WizardControl ParentControl { get; set; }

		public virtual WizardPage PreviousPage { get; set; }

		public virtual WizardPage NextPage { get; set; }

        /// <summary>
        /// False disables every tab after this page in the control's tab strip; CanGoBack does the
        /// same for tabs before it.
        /// </summary>
        public virtual bool CanGoNext => true;

        public virtual bool CanGoBack => true;


        /// <summary>
        /// Makes each button in ParentControl.Buttons visible, enabled and given its default label;
        /// overrides can call this and then hide or relabel buttons.
        /// </summary>
        public virtual void UpdateButtons()
        {
            // reset all buttons
            ParentControl?.Buttons?.ToList().ForEach(x => SetButtonStates(x, true));
        }

		public virtual void Reset()
		{
		}

        /// <summary>
        /// With no previous page the page stays put; the event is marked handled either way.
        /// </summary>
        public virtual void BackButtonClicked(object sender, ref RoutedEventArgs e)
        {
            if (PreviousPage != null)
            {
                ParentControl.CurrentPage = PreviousPage;
            }
            e.Handled = true;

        }

		/// <summary>
		/// The command runs even when there is no next page, which leaves the current page shown.
		/// </summary>
		public virtual void NextButtonClicked(object sender, ref RoutedEventArgs e)
        {
            NextButtonCommand?.Execute(e);
			if (NextPage != null)
            {
                ParentControl.CurrentPage = NextPage;
            }
            e.Handled = true;
        }
	    public virtual void CancelButtonClicked(object sender, ref RoutedEventArgs e)
        {
        }
        public virtual void ApplyButtonClicked(object sender, ref RoutedEventArgs e)
        {
        }

		/// <summary>
		/// The window the page is shown in; null while it is in none.
		/// </summary>
		protected static Window GetWindow(DependencyObject page)
		{
			return Window.GetWindow(page);
		}

		/// <summary>
		/// An empty contentOverride restores the localized default label; a missing control or
		/// button changes nothing.
		/// </summary>
		protected virtual void SetButtonStates(WizardButton button, bool isVisible, bool isEnabled = true, string contentOverride = "")
        {
            var btn = ParentControl?.GetButton(button);
            if (btn == null) return;
			btn.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            btn.IsEnabled = isEnabled;
            btn.Content = string.IsNullOrEmpty(contentOverride) ? WizardControl.ButtonContent(button) : contentOverride;
        }
    }
}
