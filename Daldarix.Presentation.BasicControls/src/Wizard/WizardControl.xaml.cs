/*
 * Hosts a set of WizardPage controls in one grid and shows only the current page, collapsing the
 * one shown before whenever CurrentPage changes. Each change runs UpdateUi, which lets the page
 * set up the shared buttons, rebuilds a tab strip by walking PreviousPage and NextPage links out
 * from the current page, and enables tabs from the pages' CanGoBack and CanGoNext. Tab items are
 * built only when the current page has no banner image. Back and Next clicks are forwarded to the
 * current page, which moves CurrentPage itself, and choosing a tab jumps straight to that tab's
 * page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.Presentation.BasicControls.Helpers;

namespace Daldarix.Presentation.BasicControls.Wizard
{
    /// <summary>
    /// Interaction logic for WizardControl.xaml
    /// </summary>
    public partial class WizardControl
    {
		/// <summary>
		/// Copied from the current page in RebuildNavigation; null means navigation tabs are built.
		/// </summary>
		public static readonly DependencyProperty BannerImageProperty =
			DependencyProperty.Register("BannerImage", typeof(BitmapImage), typeof(WizardControl));

		public WizardControl()
		{
			InitializeComponent();
        }
		
		/// <summary>
		/// Non-positive width or height fall back to 600 by 515.
		/// </summary>
		public WizardControl(HashSet<WizardPage> pages, WizardPage startPage, Size size)
		{
			Width = size.Width > 0 ? size.Width : 600;
			Height = size.Height > 0 ? size.Height : 515;

			InitializeComponent();
			// Sizes the tab strip's template parts before any page is shown.
			InitializeNavigationTabControl();
			Pages = pages;
            foreach (var page in Pages)
            {
                page.ParentControl = this;
				page.Visibility = Visibility.Collapsed;
				WizardGrid.Children.Add(page);
            }

            // Goes through the setter, so UpdateUi shows the start page and builds its tabs; a
            // null start page equals the initial field and leaves every page collapsed.
            CurrentPage = startPage;            
		}



        public HashSet<WizardPage> Pages { get; }

        public WizardPage CurrentPage
        {
            get => _currentPage;
            set
            {
                // Reselecting the shown page skips the rebuild.
                if (value == _currentPage)
                    return;
                // The page shown last, not the page's own PreviousPage link; UpdateUi uses it only
                // to collapse it.
                PreviousPage = _currentPage;
                _currentPage = value;
                UpdateUi();
            }
        }
        private WizardPage PreviousPage { get; set; }

        private WizardPage _currentPage;
        private bool _handleTabControlEvents;

        private IEnumerable<WizardButton> _buttons;

        /// <summary>
        /// Returns null for values with no matching button, which SetButtonStates treats as nothing
        /// to change.
        /// </summary>
        public Button GetButton(WizardButton button)
        {
            switch (button)
            {
                case WizardButton.Back:
                    return BackButton;
                case WizardButton.Next:
                    return NextButton;
                case WizardButton.Apply:
                    return ApplyButton;
                case WizardButton.Cancel:
                    return CancelButton;
                case WizardButton.Finish:
                    return FinishButton;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Finish is left out, so the reset in WizardPage.UpdateButtons never touches it.
        /// </summary>
        public IEnumerable<WizardButton> Buttons =>
            _buttons ?? (_buttons = new[]
            {WizardButton.Back, WizardButton.Next, WizardButton.Apply, WizardButton.Cancel});

        /// <summary>
        /// Unknown values yield an empty label.
        /// </summary>
        public static string ButtonContent(WizardButton buttonType)
        {
            switch (buttonType)
            {
                case WizardButton.Back:
                    return CommonResource.C_Back;
                case WizardButton.Next:
                    return CommonResource.C_Next;
                case WizardButton.Apply:
                    return CommonResource.C_Apply;
                case WizardButton.Cancel:
                    return CommonResource.C_Cancel;
                case WizardButton.Finish:
                    return CommonResource.C_Finish;
                default:
                    return string.Empty;
            }
        }

        public BitmapImage BannerImage
		{
			get => (BitmapImage)GetValue(BannerImageProperty);
			set => SetValue(BannerImageProperty, value);
		}

		/// <summary>
		/// Looks the name up through FindName; null when nothing by that name exists or it is not a
		/// Button.
		/// </summary>
		public Button GetButton(string buttonName)
		{
			return FindName(buttonName) as Button;
		}
		
		/// <summary>
		/// Tabs run oldest to newest around the selected one, which is left untouched. Example with
		/// tabs A, B, C, D and C selected: B is enabled if C.CanGoBack, then A if B.CanGoBack; D is
		/// enabled if C.CanGoNext. Once one test fails, every tab further out in that direction is
		/// disabled. A missing page counts as true, and items that are not TabItems are skipped
		/// without changing the result.
		/// </summary>
		public void UpdateNavigationEnabledStates()
        {
            if (!RequiresNavigation) return;
            var isValid = true;
            for (var index = WizardNavigationTabControl.SelectedIndex - 1; index >= 0; index--)
            {
                if (WizardNavigationTabControl.Items.GetItemAt(index) is TabItem navItem)
                {
                    if (!isValid)
                    {
                        navItem.IsEnabled = false;
                        continue;
                    }

                    isValid = GetPageFromNavigationIndex(index + 1)?.CanGoBack ?? true;
                    navItem.IsEnabled = isValid;
                }
            }
            
            isValid = true;
            for (var index = WizardNavigationTabControl.SelectedIndex + 1; index < WizardNavigationTabControl.Items.Count; index++)
            {
                if (WizardNavigationTabControl.Items.GetItemAt(index) is TabItem navItem)
                {
                    if (!isValid)
                    {
                        navItem.IsEnabled = false;
                        continue;
                    }

                    isValid = GetPageFromNavigationIndex(index - 1)?.CanGoNext ?? true;
                    navItem.IsEnabled = isValid;
                }
            }
        }

		/// <summary>
		/// Order matters: the previous page is hidden first, and the enabled states need the
		/// SelectedIndex set by RebuildNavigation. With a null current page only the previous page
		/// is hidden and the tabs are left as they were.
		/// </summary>
		private void UpdateUi()
		{
			if (PreviousPage != null)
				PreviousPage.Visibility = Visibility.Collapsed;
			if (CurrentPage == null) return;
			CurrentPage.Visibility = Visibility.Visible;
			CurrentPage.UpdateButtons();
			RebuildNavigation();
			UpdateNavigationEnabledStates();
        }

		/// <summary>
		/// Event handling is off while items are cleared, added and selected, so those selection
		/// changes do not set CurrentPage.
		/// </summary>
		private void RebuildNavigation()
		{
            _handleTabControlEvents = false;
			WizardNavigationTabControl.Items.Clear();
            BannerImage = CurrentPage.BannerImage;
            if (RequiresNavigation)
            {
                var navItemsLinkedList = new LinkedList<WizardNavigationTabItem>();
                // The backward walk includes the current page, so the returned index is its
                // position in the list. Example: P1 "A", P2 with no identifier, P3 "C" current: P3
                // gets 0, P2 is skipped, P1 gets 1; the list is P1, P3 and index 1 selects P3. If
                // the current page has no identifier, the nearest earlier identified page is
                // selected; with none at all the index is -1.
                var selectedItemIndex =
                    AddNavigationTabItems(CurrentPage, x => navItemsLinkedList.AddFirst(x), "PreviousPage");
                // Starts at NextPage so the current page is not added twice.
                AddNavigationTabItems(CurrentPage.NextPage, x => navItemsLinkedList.AddLast(x), "NextPage");

                foreach (var tabItem in navItemsLinkedList)
                    WizardNavigationTabControl.Items.Add(tabItem);

				WizardNavigationTabControl.SelectedIndex = selectedItemIndex;
            }

			_handleTabControlEvents = true;
        }
        
		private bool RequiresNavigation => BannerImage == null;

		/// <summary>
		/// Out-of-range indexes and items that are not WizardNavigationTabItems give null.
		/// </summary>
		private WizardPage GetPageFromNavigationIndex(int index)
		{
            if (index < 0 || index > WizardNavigationTabControl.Items.Count - 1)
				return null;
			return (WizardNavigationTabControl.Items.GetItemAt(index) as WizardNavigationTabItem)?.Page;
        }

		/// <summary>
		/// Follows the link named by pageProperty until it reaches null, skipping pages with no
		/// NavigationIdentifier without ending the walk; the links must not form a cycle, or the
		/// loop never ends. Returns the number of pages added minus one.
		/// </summary>
		private int AddNavigationTabItems(WizardPage start, System.Action<WizardNavigationTabItem> where, string pageProperty)
		{
			var current = start;
			var currentIndex = -1;

            while (current != null)
			{
				if (!string.IsNullOrEmpty(current.NavigationIdentifier))
				{
					currentIndex++;

					// The style comes from this control's resources and is null when the key is
					// absent.
					var navigationItem = new WizardNavigationTabItem(current) {Style = Resources[VerticalTextTabItemStyle] as Style};
					where(navigationItem);
				}

				current = current.GetPropertyValue<WizardPage>(pageProperty);

            }
			return currentIndex;
        }

		/// <summary>
		/// ApplyTemplate makes the template parts findable; a part that is absent or of another
		/// type is left alone.
		/// </summary>
		private void InitializeNavigationTabControl()
		{
			WizardNavigationTabControl.ApplyTemplate();

			if (WizardNavigationTabControl.Template.FindName(ContentPanel, WizardNavigationTabControl) is Border contentPanel)
				contentPanel.Width = ContentPanelWidth;

			if (WizardNavigationTabControl.Template.FindName(HeaderPanel, WizardNavigationTabControl) is TabPanel headerPanel)
				headerPanel.Width = HeaderPanelWidth;
        }

		private const string VerticalTextTabItemStyle = "VerticalTextTabItemStyle";
        private const string HeaderPanel = "HeaderPanel";
        private const int HeaderPanelWidth = 152;
        private const string ContentPanel = "ContentPanel";
        private const int ContentPanelWidth = 8;

        #region Event Handlers
        
        /// <summary>
        /// UpdateUi runs again after the page handler, so buttons and tabs are refreshed even when
        /// the page stayed the same.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
		{
			CurrentPage?.BackButtonClicked(sender, ref e);
            UpdateUi();
            e.Handled = true;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage?.NextButtonClicked(sender, ref e);
			e.Handled = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
            CurrentPage?.CancelButtonClicked(sender, ref e);
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage?.ApplyButtonClicked(sender, ref e);
        }

        /// <summary>
        /// Finish ends a wizard whose last page hides Apply: the page's apply step runs, and the
        /// page closes the window.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            CurrentPage?.ApplyButtonClicked(sender, ref e);
        }

        private void WizardNavigationTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			// Ignores the selection changes that RebuildNavigation makes itself.
			if (!_handleTabControlEvents) return;
            // Setting CurrentPage rebuilds the tabs, which resets the selection to the new page.
            CurrentPage = GetPageFromNavigationIndex(WizardNavigationTabControl.SelectedIndex);
			e.Handled = true;
        }

        #endregion
    }
}
