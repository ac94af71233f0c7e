/*
 * Holds a node of a parsed tree: an ordered list of OptionValue entries whose values are plain
 * data, lists or nested Element objects, plus an id, a name and the parent given at construction.
 * Lookups by name go through GetOptions(string), which compares each option's GetNameWithoutQuotes
 * with the requested name. The single-value getters and setters sit on top of that lookup.
 * Descendents, FindAll, FindAllItems and Dump walk the tree by recursing into option values that
 * are themselves Element instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.daldarix.bipdef;
using com.daldarix.bipplatform;

namespace com.daldarix.biparser.dalifile.dalelements
{
	public class Element
	{
		private bool isProcedural;
		private readonly Definition definition;
		private readonly Element parent;
		/// <summary>
		/// Ordered, and it may hold several options with the same name. GetOptions() hands out this
		/// same list, so callers that add to or remove from it change the element directly.
		/// </summary>
		private readonly List<OptionValue> options = new List<OptionValue>();
		/// <summary>
		/// There is no setter here, so it stays null unless a derived class assigns it.
		/// </summary>
		protected string name;
		private string id;

		/// <summary>
		/// Used for elements with no parent; GetParent returns null for them.
		/// </summary>
		protected Element(Definition definition)
		{
			this.definition = definition;
			parent = null;
		}

		public Element(Definition definition, Element parent)
		{
			this.definition = definition;
			this.parent = parent;
		}

		public void SetId(string value)
		{
			this.id = value;
		}

		public string GetId()
		{
			return id;
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<OptionValue> GetOptions()
		{
			return options;
		}

		public string GetName()
		{
			return name;
		}

		public void SetIsProcedural(bool value)
		{
			this.isProcedural = value;
		}

		public bool GetIsProcedural()
		{
			return isProcedural;
		}

		public Element GetParent()
		{
			return parent;
		}

		public Definition GetDefinition()
		{
			return definition;
		}

		/// <summary>
		/// Depth-first and pre-order: a child comes before its own descendants. If A holds child B
		/// and B holds C, A gives [B, C]. Only values that are directly an Element are followed;
		/// elements inside list values are not.
		/// </summary>
		public List<Element> Descendents()
		{
			var result = new List<Element>();
			foreach (var o in options)
			{
				var element = o.GetValue() as Element;
				if (element != null)
				{
					result.Add(element);
					result.AddRange(element.Descendents());
				}
			}
			return result;
		}

		public List<OptionValue> GetItem(string what)
		{
			return GetOptions(what);
		}



		/// <summary>
		/// Yields a value only when exactly one option matches; zero matches or duplicates give
		/// default(T). A stored value of another type makes the cast throw InvalidCastException.
		/// </summary>
		public T GetSingleValue<T>(string name)
		{
			List<OptionValue> list = GetOptions(name);
			if (list.Count == 1)
			{
				foreach (OptionValue ov in list)
				{
					return (T) ov.GetValue();
				}
			}
			return default(T);
		}


        /// <summary>
        /// Same rule as the other overload, but falls back to def instead of default(T).
        /// </summary>
        public T GetSingleValue<T>(String name, T def)
        {
            List<OptionValue> list = GetOptions(name);
            if (list.Count == 1)
            {
                foreach (OptionValue ov in list)
                {
                    return (T)ov.GetValue();
                }
            }
            return def;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive on the name with quotes removed. The result
        /// is a new list, so removing from it leaves the element's options untouched.
        /// </summary>
        public List<OptionValue> GetOptions(String name) {
            var result = new List<OptionValue>();
            foreach (OptionValue ov in GetOptions()) {
                String nameWithoutQuotes = ov.GetNameWithoutQuotes();
                if (nameWithoutQuotes == name) {
                    result.Add(ov);
                }
            }
            return result;
        }

        /// <summary>
        /// Same matching as GetOptions(string), but collects the raw values in an untyped
        /// ArrayList.
        /// </summary>
        public ArrayList GetOptionValuesOld(string name)
        {
            var result = new ArrayList();
            foreach (OptionValue ov in GetOptions())
            {
                string nameWithoutQuotes = ov.GetNameWithoutQuotes();
                if (nameWithoutQuotes == name)
                {
                    result.Add(ov.GetValue());
                }
            }
            return result;
        }

        /// <summary>
        /// Each matched value is replaced by its ToString() result passed through StringUtils.Trim
        /// with the double-quote character. The list therefore holds those strings rather than the
        /// original objects.
        /// </summary>
        public ArrayList GetTrimmedOptionValues(string name) {
            var result = new ArrayList();
            foreach (OptionValue ov in GetOptions())
            {
                var nameWithoutQuotes = ov.GetNameWithoutQuotes();
                if (nameWithoutQuotes == name)
                {
                    object value = ov.GetValue();
                    String s = value.ToString();
                    if (s != null)
                    {
                        value = StringUtils.Trim(s, "\"");
                    }
                    result.Add(value);
                }
            }
            return result;
        }

        /// <summary>
        /// With a plain object value, the option's definition is taken from the item. The
        /// TypedValue overloads below take it from the value instead.
        /// </summary>
        public void AddOption(string name, Item item, object value) {
            GetOptions().Add(new OptionValue(this, name, item, item.GetDefinition(), value));
        }

        public void AddOption(Item item, object value)
        {
            GetOptions().Add(new OptionValue(this, item.GetName(), item, item.GetDefinition(), value));
        }

        /// <summary>
        /// Looks the item up by position in this element's definition.
        /// </summary>
        public void AddOption(int itemIdx, object value) {
            Item item = GetDefinition().GetItem(itemIdx);
            GetOptions().Add(new OptionValue(this, item.GetName(), item, item.GetDefinition(), value));
        }

        /// <summary>
        /// Looks the item up by name in this element's definition, and returns the new option so
        /// the caller can keep a handle on it.
        /// </summary>
        public OptionValue AddOption(string itemName, object value) {
            Item item = GetDefinition().GetItem(itemName);
            var ret = new OptionValue(this, item.GetName(), item, item.GetDefinition(), value);
            GetOptions().Add(ret);
            return ret;
        }
        public void AddOption(string name, Item item, TypedValue value)
        {
            GetOptions().Add(new OptionValue(this, name, item, value.GetDefinition(), value.GetValue()));
        }

        public void AddOption(Item item, TypedValue value)
        {
            GetOptions().Add(new OptionValue(this, item.GetName(), item, value.GetDefinition(), value.GetValue()));
        }

		/// <summary>
		/// Writes the id, then each option one indent level deeper. A nested element prints its
		/// option name and then dumps itself recursively. A list prints as "[ 1 2 ]". Any other
		/// value prints as "name value".
		/// </summary>
		public virtual void Dump(BipStreamWriter writer)
		{
			writer.WriteLine("{0}", GetId());
			writer.SetIndent(writer.GetIndent() + 1);
            foreach (OptionValue ov in GetOptions()) {
                var element = ov.GetValue() as Element;
		        if (element != null) {
		            writer.Write("{0} ", ov.GetName());
					element.Dump(writer);
		        }
		        else if (ov.GetValue() is ArrayList)
		        {
		            writer.Write("[ ");
					var list = (ArrayList) ov.GetValue();
		            foreach (var innerValue in list)
		            {
		                writer.Write("{0} ", innerValue);
		            }
		            writer.WriteLine("]");
		        } 
		        else {
		            writer.WriteLine("{0} {1}", ov.GetName(), ov.GetValue());
		        }
		    }
		    // Restores the indent raised above, so sibling output stays aligned after nested
		    // dumps.
		    writer.SetIndent(writer.GetIndent() - 1);
		}

		/// <summary>
		/// For each option, the predicate is tested on the value itself, then on each entry when
		/// the value is a collection, then recursively inside it when the value is an Element.
		/// Results keep option order, with an option's own match before its nested ones.
		/// </summary>
		public virtual ICollection FindAll(IPredicate predicate)
		{
			var result = new ArrayList();
		    foreach (OptionValue value in options) {
		        if (predicate.Match(value.GetValue())) {
		        	result.Add(value.GetValue());
		        }
				if (value.GetValue() is ICollection)
				{
					var itemList = (ICollection) value.GetValue();
					foreach (var itemInList in itemList)
		            {
		                if (predicate.Match(itemInList)) {
		                	result.Add(itemInList);
		                }
		            }
		        }
				if (value.GetValue() is Element)
				{
					var itemElement = (Element) value.GetValue();
					var nestedMatches = itemElement.FindAll(predicate);
					result.AddRange(nestedMatches);
		        }
		    }
		    return result;
		}

		/// <summary>
		/// Unlike FindAll, the predicate receives OptionValue objects, and the walk descends only
		/// into Element values, not into collections.
		/// </summary>
		public virtual ICollection FindAllItems(IPredicate predicate)
		{
			var result = new ArrayList();
		    foreach (OptionValue value in options) {
		        if (predicate.Match(value)) {
		        	result.Add(value);
		        }
				if (value.GetValue() is Element)
				{
					var itemElement = (Element) value.GetValue();
					var nestedMatches = itemElement.FindAllItems(predicate);
					result.AddRange(nestedMatches);
		        }
		    }
		    return result;
		}

		/// <summary>
		/// List.Remove drops only the first equal entry, and does nothing if the option is absent.
		/// </summary>
		public void RemoveOption(OptionValue value)
		{
		    options.Remove(value);
		}

		/// <summary>
		/// Keeps the replaced option's position in the list; an option that is not in the list
		/// throws an argument error. The new option takes its definition from newValue.
		/// </summary>
		public void ReplaceOption(OptionValue valueToReplace, Item newItemDef, TypedValue newValue) {
			var index = options.IndexOf(valueToReplace);
			if (index < 0)
			{
				throw  ErrorUtils.CreateArgError("Value is not in element");
			}
			options.RemoveAt(index);
		    options.Insert(index, new OptionValue(this, newItemDef.GetName(), newItemDef, newValue.GetDefinition(), newValue.GetValue()));
		}

		public void AddOption(OptionValue value)
		{
		    options.Add(value);
		}
		
		public void Clear() {
		    options.Clear();
		}

		/// <summary>
		/// Exactly one option must match; zero or several throw. The local list is a filtered copy,
		/// but ChangeValue acts on the shared OptionValue objects.
		/// </summary>
		public void SetSingleValue(string s, object what) {
		    var options = GetOptions(s);
			if (options.Count != 1) throw  ErrorUtils.CreateAppError("option not valid");
		    foreach (OptionValue optionValue in options) {
		        optionValue.ChangeValue(what);
		    }
		}
		
		/// <summary>
		/// Changes every matching option; with no match it does nothing.
		/// </summary>
		public void SetAnyValue(string s, object what) {
		    List<OptionValue> options = GetOptions(s);
		    foreach (OptionValue optionValue in options) {
		        optionValue.ChangeValue(what);
		    }
		}

	}
}
