/*
 * Checks the type converters that turn enums and matrices into display text and back. Each is
 * reached through TypeDescriptor, so it must be registered on its type rather than created
 * directly.
 */
using System;
using System.ComponentModel;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;
using Xunit;

namespace Daldarix.Tests.Base
{
	public class ConverterTests
	{
		[Fact]
		public void EnumLocalizedConverterShowsTheResourceTextNamedByTheDescription()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(AnimationLoopingEnum));

			Assert.IsType<EnumLocalizedConverter>(converter);
			// The display text comes from the resource named by the member's Description, and
			// reading that text back gives the member.
			Assert.Equal("Loop With Offset", converter.ConvertToString(AnimationLoopingEnum.LoopWithOffset));
			Assert.Equal(AnimationLoopingEnum.LoopWithOffset, converter.ConvertFromString("Loop With Offset"));
			// A stored member name still converts back.
			Assert.Equal(AnimationLoopingEnum.Mirror, converter.ConvertFromString("Mirror"));
		}

		[Fact]
		public void EnumLocalizedValueConverterResolvesShortKeysAndFallsBackToTheMemberName()
		{
			EnumLocalizedValueConverter converter = new EnumLocalizedValueConverter();

			// "CommonResource.C_None" leaves out the resource namespace.
			Assert.Equal("C_None", converter.Convert(MajorLatitude.None));
			// RefineUntils.FrameCount has a Description that resolves to its resource text.
			Assert.Equal("Minimum frames reached", converter.Convert(RefineUntils.FrameCount));
			// Members with no Description show their name.
			Assert.Equal("Connecting", converter.Convert(ConnectionStatus.Connecting));
		}

		[Fact]
		public void MatrixConverterWritesRowsAndReadsThemBack()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Matrix34));
			Matrix34 matrix = new Matrix34(1, 0, 0, 0, 0.5f, 0, 0, 0, 2, 10, -2.25f, 3);

			string text = converter.ConvertToString(matrix);

			// Four rows of three values are separated by semicolons. Reading needs all four rows,
			// so the two-row string below throws FormatException.
			Assert.Equal("1, 0, 0; 0, 0.5, 0; 0, 0, 2; 10, -2.25, 3", text);
			Assert.True(matrix == (Matrix34)converter.ConvertFromString(text));
			Assert.Throws<FormatException>(() => converter.ConvertFromString("1, 0, 0; 0, 1, 0"));
		}
	}
}
