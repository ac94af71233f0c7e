/*
 * Holds a parsed output element's path item together with optional type and subtype strings. It
 * extends the base element search so that a predicate can also match the path item itself.
 */
namespace com.daldarix.biparser.dalifile.dalelements
{
	using System;
	using System.Collections;

	using Definition = com.daldarix.bipdef.Definition;
	using IPredicate = com.daldarix.bipplatform.IPredicate;

	public class OutputElement : Element
	{
		private PathItem path;
		private String outputType;
		private String outputSubType;

		public OutputElement(Definition definition, Element parent) : base(definition, parent)
		{
		}

		public void SetPath(PathItem value)
		{
			this.path = value;
		}

		public PathItem GetPath()
		{
			return path;
		}

		public void SetOutputType(String value)
		{
			outputType = value;
		}

		public String GetOutputType()
		{
			return outputType;
		}

		public void SetOutputSubType(String value)
		{
			outputSubType = value;
		}

		public String GetOutputSubType()
		{
			return outputSubType;
		}

		public override ICollection FindAll(IPredicate predicate)
		{
			ICollection base_items = base.FindAll(predicate);

			ArrayList return_items = new ArrayList(base_items);
			// The base results are copied into a new list first, so a matching path item always
			// ends up last. The predicate is asked about GetPath() even when no path has been set.
			if (predicate.Match(GetPath()))
			{
				return_items.Add(GetPath());
			}

			return return_items;
		}
	}
}
