/*
 * Shows a color button that opens a ColorPicker popup, lets the user drag that picker out into a
 * window, or, when UseColorPanel is set, drives a ColorPanel from the toggle state. A left press
 * on the picker records the start point and captures the mouse on the Popup. Past the
 * DragDropController threshold, a clone of the picker moves into a new window, the popup closes
 * and capture passes to that window. The tear-off window and its open flag are static, so every
 * ColorButton shares one. Copy and Paste move Color through the clipboard as "Color3F".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Colors = System.Windows.Media.Colors;

using Daldarix.Common.Base.Types;
using Daldarix.LocalizationResources.BasicControlsResources;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Presentation.BasicControls.Helpers;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
	[TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
	[TemplatePart(Name = "PART_ColorPicker", Type = typeof(ColorPicker))]
	[TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
	public class ColorButton : PopupButton
	{
		/// <summary>
		/// Defaults to white and binds two-way by default, so a plain binding on Color receives
		/// picker edits and pastes.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
			"Color",
			typeof(Color), typeof(ColorButton),
			new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// When true, toggling the button also shows or unbinds a ColorPanel in SetChecked.
		/// </summary>
		public static readonly DependencyProperty UseColorPanelProperty = DependencyProperty.Register(
			"UseColorPanel",
			typeof(bool),
			typeof(ColorButton), new PropertyMetadata(false));

		/// <summary>
		/// Chooses between ColorPanel.SharedPanel and a fresh ColorPanel each time the panel is
		/// shown; defaults to the shared one.
		/// </summary>
		public static readonly DependencyProperty UseSharedColorPanelProperty = DependencyProperty.Register(
			"UseSharedColorPanel",
			typeof(bool),
			typeof(ColorButton), new PropertyMetadata(true));

		static ColorButton()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorButton), new FrameworkPropertyMetadata(typeof(ColorButton)));
		}

		protected const string PART_COLORPICKER_NAME = "PART_ColorPicker";

		private ColorPanel colorPanel;

		private ColorPicker colorPicker;
		/// <summary>
		/// Popup-relative point of the left press, compared against later moves to decide when a
		/// drag starts.
		/// </summary>
		private Point originalColorPickerMousePosition;
		/// <summary>
		/// Set by a left press on the picker and cleared by the matching release on either the
		/// picker or the tear-off window.
		/// </summary>
		private bool isColorPickerMouseDown;
		/// <summary>
		/// Set once the drag threshold is crossed; while set, moves over the tear-off window
		/// reposition it.
		/// </summary>
		private bool isDraggingColorPicker;
		/// <summary>
		/// Fixed size given to the torn-off picker; the width also centers the window under the
		/// cursor.
		/// </summary>
		private double colorPickerWidth = 234;
		private double colorPickerHeight = 420;

		/// <summary>
		/// Static, so a single tear-off window exists across all ColorButton instances; while
		/// isTearOffWindowOpen is set, presses and drags on a popup picker are ignored.
		/// </summary>
		private static Window tearOffWindow;
		private static bool isTearOffWindowOpen;

		private Double2? _relativeDpi;

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}

		public bool UseColorPanel
		{
			get { return (bool)GetValue(UseColorPanelProperty); }
			set { SetValue(UseColorPanelProperty, value); }
		}

		public bool UseSharedColorPanel
		{
			get { return (bool)GetValue(UseSharedColorPanelProperty); }
			set { SetValue(UseSharedColorPanelProperty, value); }
		}

		public ToggleButton ColorToggleButton
		{
			get { return ToggleButton; }
		}

		public Double2 RelativeDpi
		{
			get
			{
				// Computed once per button and cached; a zero axis is replaced by 1 because
				// SetTearOffWindowPosition divides by these values.
				if (!_relativeDpi.HasValue)
				{
					var relativeDpi = DpiHelper.GetRelativeDpi();

					if (Math.Abs(relativeDpi.X) < double.Epsilon)
					{
						relativeDpi.X = 1;
					}
					if (Math.Abs(relativeDpi.Y) < double.Epsilon)
					{
						relativeDpi.Y = 1;
					}
					 
					_relativeDpi = relativeDpi;
				}

				return _relativeDpi.Value;
			}
		}

		/// <summary>
		/// With UseColorPanel, the toggle state is mirrored into SetChecked first. If the shared
		/// tear-off window is still registered with PopupManager, the popup is not opened. Instead
		/// the window's picker saves its recent colors and is retargeted to this button by setting
		/// DataContext, which the clone's Color binding follows, and its OriginalColor is reset.
		/// </summary>
		protected void HandleToggleButtonClick(object sender, RoutedEventArgs e)
		{
			if (UseColorPanel)
			{
				if (ToggleButton.IsChecked.HasValue)
				{
					SetChecked(ToggleButton.IsChecked.Value);
				}
			}

			if (Popup != null)
			{
				if (PopupManager.PopupWindows.Contains(tearOffWindow))
				{
					if (tearOffWindow.Content is ColorPicker colorPicker)
					{
						colorPicker.UpdateRecentColors();
						colorPicker.DataContext = this; // set the original color back
						colorPicker.OriginalColor = Color;

						return;
					}
				}
				else
				{
					// Otherwise the normal popup opens, and PopupOpened then snapshots Color.
					Popup.IsOpen = true;
				}
			}
		}

		public override void OnApplyTemplate()
		{
			// Drag handlers are attached only if the template has a ColorPicker part; without it
			// no tear-off can start.
			colorPicker = Template.FindName(PART_COLORPICKER_NAME, this) as ColorPicker;
			if (colorPicker != null)
			{
				colorPicker.MouseLeftButtonDown += HandleColorPickerMouseLeftButtonDown;
				colorPicker.MouseMove += HandleColorPickerMouseMove;
				colorPicker.MouseLeftButtonUp += HandleColorPickerMouseLeftButtonUp;
			}

			base.OnApplyTemplate();
			ToggleButton.Click += HandleToggleButtonClick;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// Copy and Paste act when those commands are routed to this button; paste availability
			// is checked by CanExecutePaste.
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, ExecuteCopy));
			CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, ExecutePaste, CanExecutePaste));
		}

		protected override void PopupOpened(object sender, EventArgs e)
		{
			if (colorPicker != null)
			{
				// Each opening snapshots the current Color as the picker's OriginalColor.
				colorPicker.OriginalColor = Color;
			}

			base.PopupOpened(sender, e);
		}

		protected override void PopupClosed(object sender, EventArgs e)
		{
			// Recent colors are updated on each close of the popup.
			colorPicker?.UpdateRecentColors();

			base.PopupClosed(sender, e);
		}


		private void HandleColorPickerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// While a tear-off window is open, presses on the popup picker are ignored, so a
			// second tear-off cannot start.
			if (isTearOffWindowOpen)
			{
				return;
			}

			e.Handled              = true;
			isColorPickerMouseDown = true;
			isDraggingColorPicker  = false;

			// Keyboard focus leaves the picker, and the Popup holds mouse capture for the duration
			// of the press.
			ColorPicker.ClearKeyboardFocus(sender as FrameworkElement);
			Popup.CaptureMouse();

			originalColorPickerMousePosition = e.GetPosition(Popup);
		}

		private void HandleColorPickerMouseMove(object sender, MouseEventArgs e)
		{
			// Moves without a prior press, after the drag has started, or while a tear-off is open
			// do nothing, so the tear-off happens once per press.
			if (!isColorPickerMouseDown || isDraggingColorPicker || isTearOffWindowOpen)
			{
				return;
			}

			var currentMousePosition = e.GetPosition(Popup);

			if (DragDropController.IsMovementBigEnoughToDrag(originalColorPickerMousePosition, currentMousePosition))
			{
				isDraggingColorPicker = true;

				// The window is created, the Popup releases capture, the window is placed under
				// the cursor, the flag is set and the popup closes. Only then is the window shown
				// and given the capture, so the rest of the drag reaches the window's handlers.
				TearOffColorPicker();

				Popup.ReleaseMouseCapture();
				SetTearOffWindowPosition(currentMousePosition);

				isTearOffWindowOpen = true;
				Popup.IsOpen        = false;

				tearOffWindow.Show();
				tearOffWindow.CaptureMouse();

			}
		}

		private void HandleColorPickerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Once torn off, the release is handled by OnTearOffWindowMouseLeftButtonUp instead.
			if (!isColorPickerMouseDown || isTearOffWindowOpen)
			{
				return;
			}

			if (tearOffWindow?.Content is ColorPicker colorPicker)
			{
				colorPicker.ReleaseMouseCapture();
			}
			Popup.ReleaseMouseCapture();

			this.isColorPickerMouseDown = false;
			this.isDraggingColorPicker  = false;
		}

		private void OnTearOffWindowMouseMove(object sender, MouseEventArgs e)
		{
			if (!isDraggingColorPicker)
			{
				return;
			}

			// Repositioning is skipped when this button has no presentation source, since
			// PointToScreen needs one.
			if (PresentationSource.FromVisual(this) == null)
			{
				return;
			}

			SetTearOffWindowPosition(e.GetPosition(Popup));
		}

		private void SetTearOffWindowPosition(Point currentPosition)
		{
			// Screen pixels are divided by RelativeDpi. For example, a screen X of 1000 at a
			// relative DPI of 1.25 gives 800; subtracting half of 234 puts Left at 683, centering
			// the window on the cursor. Top is placed 10 above the cursor.
			var screenPosition = PointToScreen(currentPosition);

			tearOffWindow.Left = (screenPosition.X / RelativeDpi.X) - (colorPickerWidth / 2.0);
			tearOffWindow.Top  = (screenPosition.Y / RelativeDpi.Y) - 10.0; 
		}

		private void OnTearOffWindowMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!isColorPickerMouseDown)
			{
				return;
			}
			
			// Ends the drag; the window stays where it was dropped.
			tearOffWindow.ReleaseMouseCapture();

			isColorPickerMouseDown = false;
			isDraggingColorPicker  = false;
		}

		private void TearOffColorPicker()
		{
			// The clone copies the picker's contexts and original color and gets the fixed size.
			// Its Color is bound two-way to the Color path of its DataContext, so window edits
			// reach that object, which HandleToggleButtonClick sets to a ColorButton.
			var clonedColorPicker = new ColorPicker
									{
										OriginalColor = colorPicker.OriginalColor,
										Background = new SolidColorBrush(Colors.Transparent),
										DataContext = colorPicker.DataContext,
										WindowBaseContext = colorPicker.WindowBaseContext,
										FloatingWindowContext = colorPicker.FloatingWindowContext,

										Width = colorPickerWidth,
										Height = colorPickerHeight
									};

			var colorBinding = new Binding("Color")
							   {
								   Mode = BindingMode.TwoWay
							   };

			BindingOperations.SetBinding(clonedColorPicker, ColorPicker.ColorProperty, colorBinding);

			// Owned by the application's main window, kept out of the taskbar, not resizable and
			// sized to the picker.
			tearOffWindow = new WindowBase()
							{
								Title                 = BasicControlsResource.ColorButton_Color_Picker_WindowTitle,
								ShowInTaskbar         = false,
								ShowMinimizeButton    = false,
								ShowMaximizeButton    = false,

								Content               = clonedColorPicker,
								SizeToContent         = SizeToContent.WidthAndHeight,
								ResizeMode            = ResizeMode.NoResize,

								Owner                 = Application.Current.MainWindow
							};

			tearOffWindow.SetResourceReference(Control.BackgroundProperty, "WindowBrightBackgroundBrush");
			tearOffWindow.SetResourceReference(WindowBase.TitleBackgroundBrushProperty, "WindowBrightBackgroundBrush");

			tearOffWindow.MouseMove += OnTearOffWindowMouseMove;
			tearOffWindow.MouseLeftButtonUp += OnTearOffWindowMouseLeftButtonUp;
			tearOffWindow.Closed += OnTearOffWindowClosed;

			// The picker's Terminate event closes the window, which runs OnTearOffWindowClosed.
			clonedColorPicker.Terminate += delegate
			{
				tearOffWindow.Close();
			};

			// HandleToggleButtonClick checks this PopupManager registration to decide whether the
			// tear-off window is still around.
			PopupManager.AddWindow(tearOffWindow);
		}

		private void OnTearOffWindowClosed(object sender, EventArgs e)
		{
			// Closing saves recent colors, unchecks the toggle, allows new tear-offs and returns
			// activation to the main window.
			if (tearOffWindow.Content is ColorPicker colorPicker)
			{
				colorPicker.UpdateRecentColors();
			}

			SetChecked(false);

			isTearOffWindowOpen = false;

			tearOffWindow.MouseLeftButtonUp -= OnTearOffWindowMouseLeftButtonUp;
			tearOffWindow.Closed -= OnTearOffWindowClosed;

			Application.Current.MainWindow?.Activate();
		}

		private void ExecuteCopy(object sender, ExecutedRoutedEventArgs e)
		{
			var color = Color;

			try
			{
				// Stored as a Color3F under the "Color3F" format; any clipboard exception is
				// swallowed, so a failed copy raises nothing.
				Clipboard.SetData("Color3F", color.ToColor3F());
			}
			catch ( Exception )
			{
			}
		}

		private void CanExecutePaste(object sender, CanExecuteRoutedEventArgs e)
		{
			// Paste is offered only while the clipboard holds the "Color3F" format that
			// ExecuteCopy writes.
			e.CanExecute = Clipboard.ContainsData("Color3F");
		}

		private void ExecutePaste(object sender, ExecutedRoutedEventArgs e)
		{
			// Converted back through Color3 to a media color and assigned to Color, which updates
			// any two-way binding.
			var color3F = (Color3F)Clipboard.GetData("Color3F");
			Color = color3F.ToColor3().ToMediaColor();
		}

		public void SetToggleChecked(bool value)
		{
			// Sets only the toggle's IsChecked, without the panel handling that SetChecked
			// performs.
			ToggleButton.IsChecked = value;
		}

		protected override void SetChecked(bool value)
		{
			ToggleButton.IsChecked = value;

			if (!UseColorPanel)
			{
				return;
			}

			// When checked, picks the shared or a new panel, binds it to this button, shows it in
			// this button's window and places it to the right. When unchecked, unbinds from the
			// panel set by the last checked call.
			if (ToggleButton.IsChecked.GetValueOrDefault())
			{
				colorPanel = UseSharedColorPanel ? ColorPanel.SharedPanel : new ColorPanel();

				colorPanel.BindToColorButton(this);
				colorPanel.ShowWindow(this.GetWindow());
				colorPanel.PositionAgainstElement(this, PlacementMode.Right);
			}
			else
			{
				colorPanel.UnbindFromColorButton(this);
			}
		}
	}
}
