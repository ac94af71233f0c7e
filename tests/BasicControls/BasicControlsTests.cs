/*
 * Tests the user-warnings manager and several presentation view models. Results are observed
 * through a mocked INotifications and through the property names that PropertyChanged reports into
 * a list. The print-resolution tests trace how one pixel budget limits typed pixel sizes and print
 * sizes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls.UserWarnings;
using Daldarix.Presentation.BasicControls.ViewModels;
using Moq;
using Xunit;

namespace Daldarix.Tests.BasicControls
{
	public class UserWarningsTests
	{
		[Fact]
		public void DisplayWarnings_ShowsEachCategoryOnceWithItsWarningsAndStartsAfresh()
		{
			var notifications = new Mock<INotifications>();
			var warnings = new UserWarningsManager(notifications.Object);

			warnings.AddWarning("Textures", "a.png missing");
			// The repeated warning in the same category is dropped. The same text under another
			// category still counts, so WarningsCount is 2.
			warnings.AddWarning("Textures", "a.png missing");
			warnings.AddWarning("Lights", "a.png missing");
			Assert.Equal(2, warnings.WarningsCount);
			Assert.Equal(new[] { "a.png missing" }, warnings.GetWarnings("Textures"));

			warnings.DisplayWarnings("Import finished with warnings.");

			string nl = Environment.NewLine;
			// The details text lists categories in the order they were added. Each is a "Name:"
			// line, then its warnings indented by a tab, then a blank line.
			notifications.Verify(n => n.ShowWithDetails("Import finished with warnings.",
				"Textures:" + nl + "\ta.png missing" + nl + nl + "Lights:" + nl + "\ta.png missing" + nl + nl,
				NotificationButtons.OK, NotificationTypes.GenericWarning), Times.Once());
			// Displaying the warnings empties the manager, so the next batch starts from nothing.
			Assert.False(warnings.ContainsWarnings);
			Assert.Empty(warnings.GetWarnings("Textures"));
		}
	}

	public class ViewModelTests
	{
		[Fact]
		public void TimeZone_SelectionSurvivesTheListBeingRebuiltForAnotherDate()
		{
			var viewModel = new TimeZoneViewModel();
			var changed = new List<string>();
			viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

			// A new view model selects the machine's local zone.
			Assert.Equal(TimeZoneInfo.Local.Id, viewModel.SelectedTimeZoneId);
			var zone = viewModel.TimeZonesSource.Last();
			viewModel.SetTimeZoneById(zone.Id);
			Assert.Same(zone, viewModel.SelectedAdjustedTimeZone);
			Assert.Contains("SelectedTimeZoneId", changed);

			// Rebuilding the list for a date 180 days away produces new zone objects. The
			// selection is carried over by Id, not by object.
			viewModel.UpdateTimeZonesSource(DateTime.Now.AddDays(180));

			Assert.DoesNotContain(zone, viewModel.TimeZonesSource);
			Assert.Equal(zone.Id, viewModel.SelectedAdjustedTimeZone.Id);
			Assert.Equal(zone.Id, viewModel.SelectedTimeZoneId);
		}

		[Fact]
		public void TimeSpan_PartsChangeTheSpanAndNotifyEveryDerivedValue()
		{
			// The span starts at 1 day, 2 hours and 30 minutes.
			var viewModel = new TimeSpanViewModel(new TimeSpan(1, 2, 30, 0));
			var changed = new List<string>();
			viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

			// Minutes keep whole days as hours; Hours drop them.
			viewModel.Minutes = 45;
			// Setting Minutes to 45 turns 1 day 2:30 into 26:45. The day becomes 24 hours.
			Assert.Equal(new TimeSpan(26, 45, 0), viewModel.TimeSpan);
			Assert.Contains("TotalMinutes", changed);
			Assert.Contains("TimeComponent", changed);
			viewModel.Hours = 3;
			// Setting Hours replaces all 26 hours with 3, leaving 3:45.
			Assert.Equal(new TimeSpan(3, 45, 0), viewModel.TimeSpan);

			changed.Clear();
			// Assigning the value it already holds raises no PropertyChanged.
			viewModel.Hours = 3;
			Assert.Empty(changed);
		}

		[Fact]
		public void TimeSpan_SecondsKeepTheWholeDays()
		{
			var viewModel = new TimeSpanViewModel(new TimeSpan(1, 2, 30, 0));

			viewModel.Seconds = 15;

			// Seconds only replaces the seconds, giving 1 day 2:30:15.
			Assert.Equal(new TimeSpan(1, 2, 30, 15), viewModel.TimeSpan);
		}

		[Fact]
		public void Month_IsTheMonthNumberAndNotifiesOnlyOnChange()
		{
			// The view model is built from the month number 3.
			var viewModel = new DateTimeMonthViewModel(3);
			var changed = new List<string>();
			viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

			Assert.Equal(Month.March, viewModel.Month);
			viewModel.Month = Month.March;
			viewModel.Month = Month.December;
			// Assigning March again raised nothing, so December produced the only notification.
			Assert.Equal(new[] { "Month" }, changed);
			Assert.Equal(12, (int)viewModel.Month);
		}

		[Fact]
		public void PrintResolution_KeepsTheAspectAndThePixelBudget()
		{
			// Budget 1920 x 1080 at 16:9.
			var viewModel = new PrintResolutionViewModel(1920 * 1080);
			// At 16:9 the height 1000 gives a width of 1777.8, rounded to 1778. That is 1,778,000
			// pixels, within the budget of 2,073,600. The print height of 1000/300 shows that 300
			// pixels per inch is used.
			viewModel.Initialize(16.0 / 9.0, new Size(4000, 1000));

			Assert.Equal(1778, viewModel.ResolutionWidth);
			Assert.Equal(1000, viewModel.ResolutionHeight);
			Assert.Equal(1000 / 300.0, viewModel.PrintHeight, 6);

			viewModel.ResolutionWidth = 960;
			// The aspect ratio is kept: 960 × 9 / 16 = 540.
			Assert.Equal(540, viewModel.ResolutionHeight);
			Assert.Null(((IDataErrorInfo)viewModel)["ResolutionWidth"]);

			// Switching units keeps the pixels: 300 pixels per inch are 118.11 per centimetre.
			viewModel.PrintUnits = PrintResolutionViewModel.LinearUnits.Centimeters;
			Assert.Equal(300 / 2.54, viewModel.PrintResolution, 6);
			Assert.Equal(960 / 300.0 * 2.54, viewModel.PrintWidth, 6);
			Assert.Equal("cm", viewModel.PrintSizeLabel);

			// A typed size over the budget is clamped but reported.
			viewModel.ResolutionHeight = 1080;
			// A width of 5000 is clamped to the budget width of 1920, and IDataErrorInfo still
			// reports an error for it.
			viewModel.ResolutionWidth = 5000;
			Assert.Equal(1920, viewModel.ResolutionWidth);
			Assert.NotNull(((IDataErrorInfo)viewModel)["ResolutionWidth"]);
		}

		[Fact]
		public void PrintResolution_TypedPrintSizeStaysWithinThePixelBudget()
		{
			// Budget 1920 x 1080 at 16:9 and 300 pixels per inch: at most 6.4 x 3.6 inches.
			var viewModel = new PrintResolutionViewModel(1920 * 1080);
			viewModel.Initialize(16.0 / 9.0, new Size(960, 540));

			// 100 inches at 300 pixels per inch would need 30000 pixels. It is clamped to 6.4
			// inches, which is 1920 / 300, and the pixel size follows.
			viewModel.PrintWidth = 100;
			Assert.Equal(6.4, viewModel.PrintWidth, 6);
			Assert.Equal(1920, viewModel.ResolutionWidth);
			Assert.Equal(1080, viewModel.ResolutionHeight);

			viewModel.ResolutionWidth = 960;
			// 100 inches of height is clamped to 3.6 inches, which is 1080 / 300. This puts the
			// resolution back at the full budget.
			viewModel.PrintHeight = 100;
			Assert.Equal(3.6, viewModel.PrintHeight, 6);
			Assert.Equal(1920, viewModel.ResolutionWidth);
			Assert.Equal(1080, viewModel.ResolutionHeight);
		}
	}
}
