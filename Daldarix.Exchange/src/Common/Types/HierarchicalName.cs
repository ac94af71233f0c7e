using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types
{
	/// <summary>
	/// A name made of elements joined by a separator, such as a scene node path "Model|Part|Body"
	/// or a file path. Empty elements are dropped, so leading, trailing and doubled separators do
	/// not count as levels.
	/// </summary>
	[DataContract]
	[Serializable]
	public class HierarchicalName
	{
		internal const char DefaultSeparator = '|';

		[DataMember]
		private List<string> elements;

		[DataMember]
		private char separator;

		public HierarchicalName(string fullName)
			: this(fullName, DefaultSeparator)
		{
		}

		public HierarchicalName(string fullName, char separator)
		{
			this.separator = separator;
			elements = new List<string>();
			if (fullName != null)
			{
				elements.AddRange(fullName.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		public char Separator
		{
			get
			{
				return separator;
			}
		}

		/// <summary>
		/// The number of elements; 0 for an empty name.
		/// </summary>
		public int Depth
		{
			get
			{
				return elements.Count;
			}
		}

		public string FullName
		{
			get
			{
				return string.Join(separator.ToString(), elements);
			}
		}

		/// <summary>
		/// The last element, for example "Body" for "Model|Part|Body"; empty for an empty name.
		/// </summary>
		public string PartialName
		{
			get
			{
				if (elements.Count == 0)
				{
					return string.Empty;
				}
				return elements[elements.Count - 1];
			}
		}

		/// <summary>
		/// Index 0 is the outermost element.
		/// </summary>
		public string NameAtElement(int index)
		{
			return elements[index];
		}

		/// <summary>
		/// Appends one level. A name holding the separator adds several levels, as it would when
		/// given to the constructor.
		/// </summary>
		public void Push(string name)
		{
			elements.AddRange(name.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Removes and returns the last element. Throws on an empty name.
		/// </summary>
		public string Pop()
		{
			if (elements.Count == 0)
			{
				throw new InvalidOperationException("The name has no element to pop.");
			}
			string last = elements[elements.Count - 1];
			elements.RemoveAt(elements.Count - 1);
			return last;
		}

		public HierarchicalName Clone()
		{
			HierarchicalName clone = new HierarchicalName(null, separator);
			clone.elements.AddRange(elements);
			return clone;
		}

		/// <summary>
		/// Names are equal when their elements are equal, ordinal and case-sensitive. The separator
		/// does not take part.
		/// </summary>
		public override bool Equals(object obj)
		{
			HierarchicalName other = obj as HierarchicalName;
			if (other == null || other.elements.Count != elements.Count)
			{
				return false;
			}
			for (int i = 0; i < elements.Count; i++)
			{
				if (!string.Equals(elements[i], other.elements[i], StringComparison.Ordinal))
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = 17;
			foreach (string element in elements)
			{
				hash = hash * 31 + element.GetHashCode();
			}
			return hash;
		}

		public override string ToString()
		{
			return FullName;
		}
	}
}
