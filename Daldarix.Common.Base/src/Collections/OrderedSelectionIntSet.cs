using System;
using System.Collections.Generic;

namespace Daldarix.Common.Base.Collections
{
	/// <summary>
	/// A set of integers from which members can be picked at random and removed in constant time.
	/// </summary>
	public class OrderedSelectionIntSet
	{
		private readonly List<int> members = new List<int>();
		private readonly Dictionary<int, int> positions = new Dictionary<int, int>();
		private readonly Random random = new Random();

		/// <summary>
		/// Adds every integer from first to last, both included.
		/// </summary>
		public void InsertRange(int first, int last)
		{
			for (int value = first; value <= last; value++)
			{
				if (!positions.ContainsKey(value))
				{
					positions.Add(value, members.Count);
					members.Add(value);
				}
			}
		}

		public int GetRemainingCount()
		{
			return members.Count;
		}

		public bool Contains(int value)
		{
			return positions.ContainsKey(value);
		}

		/// <summary>
		/// Returns a member chosen at random; it stays in the set.
		/// </summary>
		public int SelectRandom()
		{
			if (members.Count == 0)
				throw new InvalidOperationException("The set is empty.");
			return members[random.Next(members.Count)];
		}

		public void Remove(int value)
		{
			int position;
			if (!positions.TryGetValue(value, out position))
				return;
			int last = members[members.Count - 1];
			members[position] = last;
			positions[last] = position;
			members.RemoveAt(members.Count - 1);
			positions.Remove(value);
		}
	}
}
