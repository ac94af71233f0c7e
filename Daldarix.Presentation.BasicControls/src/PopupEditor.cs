/*
 * Shows content inside a Popup it creates on first open and lets the user drag that content out
 * into a separate window by its title bar. Popup placement properties are added as owners here so
 * the created popup can follow them. Opening creates the popup if needed and focuses the editor.
 * After 250 ms it briefly captures the mouse on the visual root. Pressing, moving and releasing
 * the mouse on the title bar form a drag. Once movement passes the drag threshold, the content is
 * placed in a new WindowBase registered with PopupManager, and the editor goes transparent. The
 * new window then follows the pointer until release. PopupManager keeps the torn-off windows in a
 * static list, raises Updated whenever one is added, closed, activated or deactivated, and reports
 * whether any is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Presentation.BasicControls.Multi;

namespace Daldarix.Presentation.BasicControls
{
	[TemplatePart(Name = "PART_TitleBar", Type = typeof(FrameworkElement))]
	[TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
	public class PopupEditor : ContentControl
	{
		#region Members
		/// <summary>
		/// Stays null when the template has no PART_TitleBar, in which case dragging is never
		/// wired.
		/// </summary>
		private FrameworkElement titleBar;
		/// <summary>
		/// Created on the first open and reused for later opens.
		/// </summary>
		private Popup parentPopup;

		public static readonly DependencyProperty TitleProperty;
		public static readonly DependencyProperty ArrowPlacementProperty;
		public static readonly DependencyProperty PlacementProperty;
		public static readonly DependencyProperty PlacementTargetProperty;
		public static readonly DependencyProperty PlacementRectangleProperty;
		public static readonly DependencyProperty HorizontalOffsetProperty;
		public static readonly DependencyProperty VerticalOffsetProperty;
		public static readonly DependencyProperty CustomPopupPlacementCallbackProperty;
		public static readonly DependencyProperty StaysOpenProperty;
		public static readonly DependencyProperty IsOpenProperty;
		/// <summary>
		/// Set on title-bar mouse-down; gates both the move and the up handler.
		/// </summary>
		private bool mouseWasPressedInTitleBar;
		private bool isDragging;
		private Point mouseDownPosition;
		/// <summary>
		/// Point inside the title bar where the drag began, subtracted from the pointer's screen
		/// position so the window keeps the same grab point.
		/// </summary>
		private Point tearOffOffset;
		/// <summary>
		/// Replaced by each tear-off; only the latest window is moved by the drag.
		/// </summary>
		private Window tearOffWindow;
		#endregion


		#region Constructors

		static PopupEditor()
		{
			TitleProperty = Window.TitleProperty.AddOwner(typeof(PopupEditor));
			ArrowPlacementProperty = DependencyProperty.Register("ArrowPlacement", typeof(PlacementMode), typeof(PopupEditor), new PropertyMetadata(PlacementMode.Left));
			PlacementProperty = Popup.PlacementProperty.AddOwner(typeof(PopupEditor));
			PlacementTargetProperty = Popup.PlacementTargetProperty.AddOwner(typeof(PopupEditor));
			PlacementRectangleProperty = Popup.PlacementRectangleProperty.AddOwner(typeof(PopupEditor));
			HorizontalOffsetProperty = Popup.HorizontalOffsetProperty.AddOwner(typeof(PopupEditor));
			VerticalOffsetProperty = Popup.VerticalOffsetProperty.AddOwner(typeof(PopupEditor));
			CustomPopupPlacementCallbackProperty = Popup.CustomPopupPlacementCallbackProperty.AddOwner(typeof(PopupEditor));
			// StaysOpen defaults to false for this owner.
			StaysOpenProperty = Popup.StaysOpenProperty.AddOwner(typeof(PopupEditor), new PropertyMetadata(false));
			// Two-way by default so a bound source sees closes made by Escape or the close button.
			IsOpenProperty = Popup.IsOpenProperty.AddOwner(typeof(PopupEditor), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupEditor), new FrameworkPropertyMetadata(typeof(PopupEditor)));
		}

		
		#endregion


		#region Dependency Properties

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public PlacementMode ArrowPlacement
		{
			get { return (PlacementMode)GetValue(ArrowPlacementProperty); }
			set { SetValue(ArrowPlacementProperty, value); }
		}

		public PlacementMode Placement
		{
			get { return (PlacementMode)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}

		public UIElement PlacementTarget
		{
			get { return (UIElement)GetValue(PlacementTargetProperty); }
			set { SetValue(PlacementTargetProperty, value); }
		}

		public Rect PlacementRectangle
		{
			get { return (Rect)GetValue(PlacementRectangleProperty); }
			set { SetValue(PlacementRectangleProperty, value); }
		}

		public double HorizontalOffset
		{
			get { return (double)GetValue(HorizontalOffsetProperty); }
			set { SetValue(HorizontalOffsetProperty, value); }
		}

		public double VerticalOffset
		{
			get { return (double)GetValue(VerticalOffsetProperty); }
			set { SetValue(VerticalOffsetProperty, value); }
		}

		public CustomPopupPlacementCallback CustomPopupPlacementCallback
		{
			get { return (CustomPopupPlacementCallback)GetValue(CustomPopupPlacementCallbackProperty); }
			set { SetValue(CustomPopupPlacementCallbackProperty, value); }
		}

		public bool StaysOpen
		{
			get { return (bool)GetValue(StaysOpenProperty); }
			set { SetValue(StaysOpenProperty, value); }
		}

		public bool IsOpen
		{
			get { return (bool)GetValue(IsOpenProperty); }
			set { SetValue(IsOpenProperty, value); }
		}

		private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PopupEditor)d).OnIsOpenChanged(e);
		}

		private void OnIsOpenChanged(DependencyPropertyChangedEventArgs e)
		{
			// Closing needs no work here; only opening does.
			if (!(bool)e.NewValue)
			{
				return;
			}

			if (parentPopup == null)
			{
				// Popup.CreateRootPopup binds the popup's placement, StaysOpen and IsOpen to this
				// editor's properties of the same names, which is why they are added as owners
				// above.
				HookupParentPopup();
			}

			Focus();

			DelayInvoke.OnMainDispatcher(PrimePopupRoot, TimeSpan.FromMilliseconds(250));
		}

		private void PrimePopupRoot()
		{
			// StaysOpen is forced to true so the popup does not close while mouse capture is taken
			// and released. Its earlier value is restored afterwards.
			if (VisualTreeExtensions.GetVisualRoot(this) is IInputElement element)
			{
				var staysOpen = StaysOpen;
				StaysOpen = true;
				Mouse.Capture(element, CaptureMode.SubTree);
				Mouse.Capture(null);
				StaysOpen = staysOpen;
			}
		}

		#endregion


		#region Overrides

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			var closeButton = Template.FindName("PART_CloseButton", this) as ButtonBase;
			if (closeButton != null)
			{
				closeButton.Click += (s, e) => IsOpen = false;
			}

			titleBar = Template.FindName("PART_TitleBar", this) as FrameworkElement;
			if (titleBar != null)
			{
				titleBar.MouseLeftButtonDown += TitleBarMouseLeftButtonDown;
				titleBar.MouseMove += TitleBarMouseMove;
				titleBar.MouseLeftButtonUp += TitleBarMouseLeftButtonUp;
			}

			// Lets the editor size to content, capped at 520 by 580; this runs on every template
			// application and overwrites earlier values.
			Width = Double.NaN;
			MaxWidth = 520;
			Height = Double.NaN;
			MaxHeight = 580;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape && IsOpen)
			{
				IsOpen = false;
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		#endregion


		#region Public Methods

		public void PlaceRelativeToElement(FrameworkElement element, Point position)
		{
			Placement = PlacementMode.Relative;
			PlacementTarget = element;
			// The 15-unit shift applies only along the arrow's axis. With Top and position (100,
			// 40) the offsets are (85, 40); with Left they are (100, 25).
			HorizontalOffset = ArrowPlacement == PlacementMode.Top || ArrowPlacement == PlacementMode.Bottom
					? position.X - 15
					: position.X;

			VerticalOffset = ArrowPlacement == PlacementMode.Left || ArrowPlacement == PlacementMode.Right
					? position.Y - 15
					: position.Y;
		}
		#endregion


		#region Private Methods

		private void HookupParentPopup()
		{
			// Size limits are copied once, at creation; later changes to the editor do not reach
			// the popup.
			parentPopup = new Popup
			{
				AllowsTransparency = true,
				Width = Width,
				Height = Height,
				MaxWidth = MaxWidth,
				MaxHeight = MaxHeight,
				PopupAnimation = PopupAnimation.Fade,
			};

			// A Close command raised inside the popup closes it.
			parentPopup.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, HandleClosePopup));
			Popup.CreateRootPopup(parentPopup, this);
		}

		private void HandleClosePopup(object sender, ExecutedRoutedEventArgs e)
		{
			if (parentPopup != null)
			{
				parentPopup.IsOpen = false;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Set by callers; used only as the owner of the torn-off window.
		/// </summary>
		public Window ParentWindow { get; set; }
		#endregion

		#region Draggability

		private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			mouseDownPosition = e.GetPosition(titleBar);
			mouseWasPressedInTitleBar = true;
			// Capture keeps move and up events arriving after the pointer leaves the title bar.
			titleBar.CaptureMouse();
		}

		private void TitleBarMouseMove(object sender, MouseEventArgs e)
		{
			if (!mouseWasPressedInTitleBar)
			{
				return;
			}

			var pos = e.GetPosition(titleBar);
			if (!isDragging && DragDropController.IsMovementBigEnoughToDrag(mouseDownPosition, pos))
			{
				TearOff();
				tearOffOffset = pos;
				// Hide the popup so we don't see it moving
				Opacity = 0;

				isDragging = true;
			}

			if (isDragging)
			{
				// Example: grab point (30, 10) and pointer at screen (500, 300) give Left 470 and
				// Top 290.
				var posOnScreen = this.PointToScreenDPI(pos);
				tearOffWindow.Left = posOnScreen.X - tearOffOffset.X;
				tearOffWindow.Top = posOnScreen.Y - tearOffOffset.Y;
			}
		}

		private void TitleBarMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!mouseWasPressedInTitleBar)
			{
				return;
			}

			titleBar.ReleaseMouseCapture();
			// Any press and release on the title bar closes the popup, whether or not a drag
			// happened; a torn-off window stays open.
			parentPopup.IsOpen = false;
			if (isDragging)
			{
				// Restores the opacity zeroed at drag start, so the next open is visible.
				ClearValue(OpacityProperty);
			}

			isDragging = false;
			mouseWasPressedInTitleBar = false;
		}

		private void TearOff()
		{
			// The same Content object and template selector are reused, wrapped in a 10-unit
			// margin and a vertically scrolling view.
			var panel = new LabeledControlsPanel()
			{
				Content = new ContentControl()
				{
					Content = Content,
					ContentTemplateSelector = ContentTemplateSelector,
					Margin = new Thickness(10)
				}
			};
			var scrollViewer = new ScrollViewer
			{
				Content = panel,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
			};
			tearOffWindow = new WindowBase
			{
				Title = Title,
				ShowInTaskbar = false,
				MaxWidth = 450,

				Width = ActualWidth + 20,
				Height = ActualHeight + 20,
				ResizeMode = ResizeMode.NoResize,
				Content = scrollViewer,
				DataContext = DataContext
			};
			if (ParentWindow != null)
			{
				tearOffWindow.Owner = ParentWindow;
			}
			// Copies the main window's command bindings so commands still resolve in the torn-off
			// window; this needs Application.Current.MainWindow to be set.
			tearOffWindow.CommandBindings.AddRange(Application.Current.MainWindow.CommandBindings);

			tearOffWindow.Show();
			PopupManager.AddWindow(tearOffWindow);
		}

		#endregion
	}

	public static class PopupManager
	{
		public static event EventHandler<EventArgs> Updated;

		/// <summary>
		/// Process-wide; a window stays listed until its Closed event removes it.
		/// </summary>
		private static readonly System.Collections.Generic.List<Window> popupWindows = new System.Collections.Generic.List<Window>();
		/// <summary>
		/// Hands out the live list itself, not a snapshot.
		/// </summary>
		public static System.Collections.Generic.List<Window> PopupWindows
		{
			get
			{
				return popupWindows;
			}
		}

		public static void AddWindow(Window window)
		{
			window.Closed += (s, e) =>
			{
				popupWindows.Remove(window);
				OnUpdated();
			};
			// Activation changes also raise Updated, so listeners can re-read IsAPopupActive.
			window.Activated += (s, e) => OnUpdated();
			window.Deactivated += (s, e) => OnUpdated();
			popupWindows.Add(window);
			OnUpdated();
		}

		private static void OnUpdated()
		{
			// Static event, so sender is null.
			Updated?.Invoke(null, EventArgs.Empty);
		}

		public static bool IsAPopupActive
		{
			get
			{
				// True if any registered window is active; an empty list gives false.
				foreach (var popup in popupWindows)
				{
					if (popup.IsActive)
					{
						return true;
					}
				}

				return false;
			}
		}
	}
}
