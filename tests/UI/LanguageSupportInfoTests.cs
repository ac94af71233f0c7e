/*
 * Checks the language names for help and tutorials in supported cultures, and their English
 * fallbacks for other cultures.
 */
using System.Globalization;
using Daldarix.UI.Helpers;
using Xunit;

namespace Daldarix.Tests.UI
{
	public class LanguageSupportInfoTests
	{
		[Fact]
		public void HelpAndTutorialLanguages_FollowTheCultureAndFallBackToEnglish()
		{
			Assert.Equal("Chinese-simplified", LanguageSupportInfo.GetLanguageNameForHelp(new CultureInfo("zh-CN")));
			Assert.Equal("tw", LanguageSupportInfo.GetLanguageNameForTutorials(new CultureInfo("zh-TW")));

			// German (Austria) and French are expected to fall back to English.
			Assert.Equal("English", LanguageSupportInfo.GetLanguageNameForHelp(new CultureInfo("de-AT")));
			Assert.Equal("en", LanguageSupportInfo.GetLanguageNameForTutorials(new CultureInfo("fr")));
		}
	}
}
