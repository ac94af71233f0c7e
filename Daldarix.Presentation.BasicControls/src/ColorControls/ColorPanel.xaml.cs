/*
 * Hosts a color picker in a tool window and ties it to one ColorButton at a time through a two-way
 * binding on Color. A caller binds a button, shows the window with ShowWindow, and may then place
 * it with PositionAgainstElement. Hiding or closing the window unbinds the button and unchecks its
 * toggle. The static shared panel hides its window and keeps it for reuse, while other panels
 * close theirs. Closing drops the window reference, so the next ShowWindow builds a fresh window.
 */
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.LocalizationResources.BasicControlsResources;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
	/// <summary>
	/// Interaction logic for ColorPanel.xaml
	/// </summary>
	public partial class ColorPanel : UserControl
	{
		#region Private Fields & Statics
	
		/// <summary>
		/// Created once when the type is first used, and reused by every caller of SharedPanel.
		/// </summary>
		private static readonly ColorPanel sharedPanel = new ColorPanel();

		private ColorButton boundButton;
		private Window window;

		#endregion


		#region Constructors & Destructors

		public ColorPanel()
		{
			InitializeComponent();
		}

		#endregion


		#region Public Properties
		
		public static ColorPanel SharedPanel
		{
			get { return sharedPanel; }
		}

		#endregion
		

		#region Public Methods

		/// <summary>
		/// Any button that is already bound is unbound first, which also hides or closes the
		/// window, so ShowWindow has to come after this call.
		/// </summary>
		public void BindToColorButton(ColorButton colorButton)
		{
			if (boundButton != null)
			{
				UnbindFromColorButton(boundButton);
			}

			boundButton = colorButton;

			if (boundButton != null)
			{
				Binding binding = new Binding("Color");
				binding.Source = boundButton;
				binding.Mode = BindingMode.TwoWay;
				// With PropertyChanged, each picker change reaches the button at once instead of
				// waiting for focus loss.
				binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
				BindingOperations.SetBinding(colorPicker, ColorPicker.ColorProperty, binding);

				boundButton.ColorToggleButton.IsChecked = true;
			}
		}

		public void UnbindFromColorButton(ColorButton colorButton)
		{
			// A stale button that was already replaced by another is ignored, so the current
			// binding survives.
			if (boundButton != colorButton)
				return;

			colorPicker.SetBinding(ColorPicker.ColorProperty, (string)null);

			boundButton.ColorToggleButton.IsChecked = false;

			// This is cleared before hiding so that the IsVisibleChanged handler, finding no bound
			// button, does not unbind a second time.
			boundButton = null;

			if (this == SharedPanel)
			{
				window.Hide();
				window.Owner = null;
			}
			else
			{
				window.Close();
			}
		}
		
		#endregion


		#region Event Handlers

		private void SourceColorChanged(object sender, EventArgs e)
		{
			// Each handler copies the color one way, and both expect a bound button.
			colorPicker.Color = boundButton.Color;
		}

		private void PickerColorChanged(object sender, EventArgs e)
		{
			boundButton.Color = colorPicker.Color;
		}
		
		#endregion
		

		/// <summary>
		/// The window is built only when none exists; later calls just set the new owner and show
		/// it again.
		/// </summary>
		public void ShowWindow(Window parentWindow)
		{
			if (window == null)
			{
				ToolWindow toolWindow = new ToolWindow();
				toolWindow.Title = BasicControlsResource.ColorButton_Color_Picker_WindowTitle;
				toolWindow.SizeToContent = SizeToContent.WidthAndHeight;
				toolWindow.CanMoveByDraggingBackground = true;
				toolWindow.Content = this;
				if (this == SharedPanel)
				{
					toolWindow.HideWindowOnClose = true;
				}
				toolWindow.ShowCloseButton = true;
				toolWindow.IsVisibleChanged += ToolWindowIsVisibleChanged;
				toolWindow.Closed += ToolWindowClosed;
				window = toolWindow;
			}

			window.Owner = parentWindow;
			window.Show();
		}
		
		public void PositionAgainstElement(FrameworkElement targetElement, PlacementMode mode)
		{
			// This needs the window created by ShowWindow, and it passes a fixed offset of 0, -20.
			window.PositionAgainstElement(targetElement, mode, new Point(0, -20));
		}


		#region ToolWindow Event Handlers

		private void ToolWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!window.IsVisible && boundButton != null)
			{
				UnbindFromColorButton(boundButton);
			}
		}

		private void ToolWindowClosed(object sender, EventArgs e)
		{
			if (boundButton != null)
			{
				UnbindFromColorButton(boundButton);
			}
			
			// Dropping the reference makes the next ShowWindow create a new window.
			window = null;
		}
		
		#endregion
	}
}
