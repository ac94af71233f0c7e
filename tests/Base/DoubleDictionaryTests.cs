/*
 * Checks that removing an absent key from either side of DoubleDictionary leaves both directions
 * intact. It also checks that ObservableList raises neither change event for an item it does not
 * hold.
 */
using Daldarix.Common.Base.Collections;
using Daldarix.Common.DataModel.Base;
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

	public class ObservableListTests
	{
		[Fact]
		public void RemovingAnItemThatIsNotThereRaisesNoRemoveEvent()
		{
			var items = new ObservableList<string> { "a" };
			var events = 0;
			items.CollectionChanged += (s, e) => events++;
			items.CollectionChangedEx += (s, e) => events++;

			Assert.False(items.Remove("b"));
			items.Remove((object)"b");
			Assert.Equal(0, events);

			// Removing a present item raises each of the two events once, giving a count of two.
			items.Remove((object)"a");
			Assert.Equal(2, events);
			Assert.Empty(items);
		}
	}
}
