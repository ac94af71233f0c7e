/*
 * Holds factories in insertion order; InsertFactory appends without checking for duplicates or
 * nulls, and Factories exposes the live list.
 */
using System.Collections.Generic;

namespace Daldarix.Common.Base.Net
{
	public class GenericFactorySet<T> : IFactorySet<T>
	{
		private readonly List<IFactory<T>> factories = new List<IFactory<T>>();
		public System.Collections.Generic.IEnumerable<IFactory<T>> Factories
		{
			get
			{
				return factories;
			}
		}

		public void InsertFactory(IFactory<T> f)
		{
			factories.Add(f);
		}
	}
}
