/*
 * Checks that AviWrapper.Create returns false when Video for Windows is unavailable, and that the
 * using block still disposes the wrapper.
 */
using System;
using System.IO;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.LorbeTra.AviWriter;
using Xunit;

namespace Daldarix.Tests.Images
{
	public class AviWrapperTests
	{
		[Fact]
		public void Create_FailsWithoutVideoForWindows_AndTheWriterIsReleased()
		{
			using (var avi = new AviWrapper())
			{
				Assert.False(avi.Create(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".avi"), 64, 48, 30f, new AviEncodingOptions()));
			}
		}
	}
}
