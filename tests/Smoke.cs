using Xunit;

namespace Daldarix.Tests
{
	public class Smoke
	{
		[Fact]
		public void Runs() { Assert.True(true); }
	}
}
