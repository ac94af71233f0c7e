using Daldarix.Common.Base.Collections;
using Xunit;

namespace Daldarix.Tests.Base
{
	public class DoubleDictionaryTests
	{
		[Fact]
		public void RemovingAKeyThatIsNotThereReturnsFalseAndKeepsBothSides()
		{
			DoubleDictionary<string, int> ids = new DoubleDictionary<string, int>();
			ids.Add("left", 1);

			Assert.False(ids.Remove("right"));
			Assert.False(ids.ReverseDictionary.Remove(2));
			Assert.Equal(1, ids["left"]);
			Assert.Equal("left", ids.ReverseDictionary[1]);
		}
	}
}
