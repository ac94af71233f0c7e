using System;
using System.Windows;
using System.Windows.Forms;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.IO;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;

namespace Daldarix.Common.Interfaces;

public static class ScreenHelpers
{
	/// <summary>
	/// The size is clamped to the primary working area, then centred in it. For example, a
	/// 0,0,1920×1040 area with a requested 1000×2000 gives a 1000×1040 window at (460, 0).
	/// </summary>
	public static Rect CenterLargeWindow(Size recommendedSize)
	{
		var windowSize = recommendedSize;
		var workArea   = Screen.PrimaryScreen.WorkingArea.ToRect();
		if (windowSize.Width > workArea.Width)
		{
			windowSize.Width = workArea.Width;
		}

		if (windowSize.Height > workArea.Height)
		{
			windowSize.Height = workArea.Height;
		}

		var location = new Point(workArea.Left + (workArea.Width / 2) - (windowSize.Width / 2),
								 workArea.Top + (workArea.Height / 2) - (windowSize.Height / 2));
		return new Rect(location, windowSize);
	}

	/// <summary>
	/// Device y points up and screen y points down, hence the negated Y. With Left 100 and Width
	/// 800, device x 0 maps to 500 and -1 maps to 100.
	/// </summary>
	public static Float2 DeviceSpaceToScreenSpace(Float3 devicePoint, Rect screenRectangle)
	{
		// Screen space is 0..1 starting in upper left corner
		var screenPosition = new Float2((devicePoint.X + 1f) / 2f, (-devicePoint.Y + 1f) / 2f);
		return new Float2(screenPosition.X * (float)(screenRectangle.Width) + (float)screenRectangle.Left,
						  screenPosition.Y * (float)(screenRectangle.Height) + (float)(screenRectangle.Top));
	}

	/// <summary>
	/// This is the inverse of DeviceSpaceToScreenSpace. A zero-width or zero-height rectangle gives
	/// infinite or NaN components instead of an exception.
	/// </summary>
	public static Float2 ScreenSpaceToDeviceSpace(Point screenPoint, Rect screenRectangle)
	{
		Float2 screenPosition = new Float2();
		screenPosition.X = (float)(screenPoint.X - screenRectangle.Left) / (float)(screenRectangle.Width);
		screenPosition.Y = (float)(screenPoint.Y - screenRectangle.Top) / (float)(screenRectangle.Height);
		// Device space is -1..1 starting in lower left
		return new Float2
		{
			X = (screenPosition.X * 2f) - 1f,
			Y = -((screenPosition.Y * 2f) - 1f)
		};
	}

	/// <summary>
	/// Returns whether the supplied <see cref="Window"/>, shrunk by the margin, is visible on any of the display monitors.
	/// </summary>
	/// <param name="window">Window to return visibility of.</param>
	/// <returns>True iff any portion of the window is visible.</returns>
	public static bool IsWindowWithinScreenBounds(Window window, int margin)
	{
		// in case a "cheeky" user positions it half off the screen
		var topLeft = new Rect((int)window.Left, (int)window.Top, (int)window.Width, (int)window.Height);
		// A negative inflate shrinks every side by margin, so the window must reach more than
		// margin units into a working area to count as visible.
		topLeft.Inflate(-margin, -margin);

		foreach (var screen in Screen.AllScreens)
		{
			// Only working areas are checked, not full screen bounds; rectangles that merely touch
			// do not count as intersecting.
			if (screen.WorkingArea.IntersectsWith(topLeft.ToRectangle()))
				return true;
		}

		return false;
	}


	/// <summary>
	/// Centers the window on the primary screen
	/// </summary>
	/// <param name="window"></param>
	public static void CenterWindowOnPrimaryScreen(Window window)
	{
		double screenWidth   = SystemParameters.PrimaryScreenWidth;
		double screenHeight  = SystemParameters.PrimaryScreenHeight;
		double windowWidth   = window.Width;
		double windowHeight  = window.Height;
		// The full primary screen size is used, not the working area. Math.Max pins a window
		// larger than the screen to the top or left edge instead of a negative position.
		window.Left =  Math.Max((screenWidth - windowWidth) / 2, 0);
		window.Top  =  Math.Max((screenHeight - windowHeight) / 2, 0);
	}
}
