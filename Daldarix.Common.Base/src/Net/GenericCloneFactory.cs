/*
 * Produces objects by cloning a stored prototype, so each Generate returns whatever baseT.Clone
 * gives. Without a description, ToString generates a clone just to show its text.
 */
using System;

namespace Daldarix.Common.Base.Net
{
	public class GenericCloneFactory<T> : IFactory<T>
		where T : ICloneable
	{
		private string desc = "";
		public T BaseAction
		{
			get
			{
				return baseT;
			}
			set
			{
				baseT = value;
			}
		}
		private T baseT;

		public GenericCloneFactory()
		{
		}

		public GenericCloneFactory(T baseT)
		{
			this.baseT = baseT;
		}

		public GenericCloneFactory(T baseT, string description)
		{
			this.baseT = baseT;
			this.desc = description;
		}


		public override string ToString()
		{
			if (desc == "")
				return this.Generate().ToString();
			else
				return desc;
		}

		public T Generate()
		{
			return (T) baseT.Clone();
		}
	}
}
