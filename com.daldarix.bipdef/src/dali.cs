/*
 * Loads a set of named definitions, each with a list of items, from a dali.xml file beside the
 * executing assembly or, if that is absent or unreadable, from the embedded resource of the same
 * name, using XmlSerializer. DefinitionManager first indexes the definitions by name. It then
 * makes a second pass over every item to link it back to its owning definition and to check that
 * its kind names a known definition. That pass also precomputes the item's option-list flag, its
 * name as ASCII bytes and an XML-safe form of its name. Callers read the finished index through
 * GetDefinitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


using com.daldarix.bipplatform;

namespace com.daldarix.bipdef
{
    /// <summary>
    /// Maps the document's root element FileDescription onto this type.
    /// </summary>
    [XmlRoot("FileDescription")]


    public class FileDescription
	{

		[XmlElement("Definition")]
		public Definition[] definition;

        public void SetDefinition(Definition[] value)
        {
            this.definition = value;
        }
        public Definition[] GetDefinition()
        {
            return this.definition;
        }
    }


    public class  DefinitionManager
    {
		/// <summary>
		/// Keyed by definition name and filled once, in the constructor.
		/// </summary>
		private readonly Dictionary<string,Definition> definitions;

		public DefinitionManager()
		{
			Assembly asm = Assembly.GetExecutingAssembly ();
			FileDescription fd = null;
			string s = asm.Location;
			string h = Path.GetDirectoryName (s);
			string p = Path.Combine (h, "dali.xml");
			// A readable file next to the assembly takes precedence over the embedded copy; any
			// error while opening or parsing it is swallowed, and loading falls back to the
			// resource.
			if (File.Exists (p)) {
				try {
					using (var fs = new FileStream (p, FileMode.Open, FileAccess.Read)) {
						var ser = new XmlSerializer (typeof(FileDescription), (string)null);
						fd = (FileDescription)ser.Deserialize (fs);
					}
				} catch (Exception) {
					fd = null;
				} 
			}
			if (fd == null) {
				// Errors here are not caught, so a missing or malformed embedded resource
				// propagates out of the constructor.
				using (var stream = asm.GetManifestResourceStream ("com.daldarix.bipdef.dali.xml")) {
					var ser = new XmlSerializer (typeof(FileDescription), (string)null);
					fd = (FileDescription)ser.Deserialize (stream);
				}
			}

			// Indexing is a separate first pass so the kind check below can refer to definitions
			// that appear later in the file.
			definitions = new Dictionary<String,Definition> ();

			{
				Definition[] definition2 = fd.GetDefinition ();
				int i = 0;
				while (i < definition2.Length) {
					Definition d = definition2 [i];
					// Dictionary.Add throws ArgumentException on a repeated name, so definition
					// names must be unique.
					definitions.Add (d.GetName (), d);
					i++;
				}
			}
			{
				Definition[] definition2 = fd.GetDefinition ();
				int i = 0;
				while (i < definition2.Length) {
					Definition d = definition2 [i];
					Item[] items = d.GetItems ();
					// A definition without Item elements gets an empty array from ClearItems, so
					// GetItem(string) and TryGetItem see no null after loading.
					if (items != null) {
						Item[] list = d.GetItems ();
						int ii = 0;
						while (ii < list.Length) {
							Item item = list [ii];
							item.SetDefinition (d);
							string name = item.GetName ();
							String kind = item.GetKind ();
							// Only the exact kind "optionList" sets the flag, and because of the
							// check below, a definition with that name must also exist.
							item.SetIsOptionList ((kind == "optionList"));

							Definition def;
							// Every item kind must be the name of some definition; a single bad
							// kind aborts the whole load with an ApplicationException naming
							// definition, item and kind.
							if (!definitions.TryGetValue (item.GetKind (), out def)) {
								throw new ApplicationException (String.Format (
									                       "item {0}.{1} has an invalid kind {2}",
									                       d.GetName (), item.GetName (), item.GetKind ()));
							}
							// For a definition whose element attribute is set to something other
							// than "true", an item named Color is stored as the bytes of "Color"
							// with double quotes around it; element definitions keep the bare
							// name.
							if (!d.GetIsElement ()) {
								String t = name;
								name = String.Format ("\"{0}\"", t);
							}
							item.SetNameInBytes (System.Text.Encoding.ASCII.GetBytes (name));
							// Spaces become underscores and '#' is dropped, so "Line #2" becomes
							// "Line_2".
							item.SetXmlName (item.GetName ().Replace (' ', '_'));
							item.SetXmlName (item.GetXmlName ().Replace ("#", ""));
							ii++;
						}
					} else {
						d.ClearItems ();
					}
					i++;
				}
			}

		}
	
		/// <summary>
		/// Hands out the dictionary itself, so changes made by a caller are seen by every other
		/// user of this manager.
		/// </summary>
		public Dictionary<string, Definition> GetDefinitions()
		{
			return definitions;
		}


	}

    public class Item
    {
		[XmlAttribute("kind")]
		public string kind;
		[XmlAttribute("name")]
		public string name;
		[XmlIgnore]
		public string xmlName;

		[XmlIgnore]
		public string field;
		[XmlAttribute("prop")]
		public string property;

		private byte[] nameInBytes;

		private object serializerUnit;
		[XmlAttribute("meta")]
		public string Meta;

        public void SetProperty ( string value)
        {
            this.property = value;
        }
        public string GetProperty ()
        {
            return this.property;
        }
        public void SetField ( string value)
        {
            this.field = value;
        }
        public string GetField ()
        {
            return this.field;
        }
        public void SetXmlName ( string value)
        {
            this.xmlName = value;
        }
        public string GetXmlName()
        {
            return this.xmlName;
        }
        public string GetName()
        {
            return this.name;
        }
        public string GetKind()
        {
            return this.kind;
        }
        public void SetNameInBytes([XmlIgnore] byte[] value)
        {
            this.nameInBytes = value;
        }
        public byte[] GetNameInBytes()
        {
            return this.nameInBytes;
        }
        public void SetSerializerUnit ( object value)
        {
            this.serializerUnit = value;
        }
        public object GetSerializerUnit()
        {
            return this.serializerUnit;
        }
        /// <summary>
        /// True only when the meta attribute is exactly "true" (case-sensitive); if it is absent or
        /// has any other text, the result is false.
        /// </summary>
        public bool GetIsMeta()
        {
            return !StringUtils.IsNullOrEmpty(this.Meta) && this.Meta.Equals("true");
        }

		private bool isOptionList;

        public void SetIsOptionList ( bool value)
        {
            this.isOptionList = value;
        }
        public bool GetIsOptionList()
        {
            return this.isOptionList;
        }

		private Definition definition;

        public void SetDefinition ( Definition value)
        {
            this.definition = value;
        }
        public Definition GetDefinition()
        {
            return this.definition;
        }
    }

	public class  Definition {

		[XmlAttribute("baseclassName")]
		public string BaseClass;
		[XmlAttribute("className")]
		public string className;
		[XmlAttribute("element")]
		public string element;
		[XmlElement("Item")]
		public Item[] item;
		[XmlAttribute("name")]
		public string name;

        public void SetName ( string value)
        {
            this.name = value;
        }
        public string GetName()
        {
            return this.name;
        }

        public Item[] GetItems()
        {
            return this.item;
        }


        /// <summary>
        /// Returns null past the end, but a negative index still throws.
        /// </summary>
        public Item TryGetItem(int index)
        {
            if (index >= this.item.Length)
            {
                return null;
            }
            return this.item[index];
        }


        /// <summary>
        /// Has no bounds check, so an index out of range throws IndexOutOfRangeException.
        /// </summary>
        public Item GetItem(int index)
        {
            return this.item[index];
        }

        public void SetElement ( string value)
        {
            this.element = value;
        }
        public string GetElement()
        {
            return this.element;
        }
        public void SetClassName ( string value)
        {
            this.className = value;
        }
        public string GetClassName()
        {
            return this.className;
        }
        public void SetBaseClass ( string value)
        {
            this.BaseClass = value;
        }
        public string GetBaseClass()
        {
            return this.BaseClass;
        }
        /// <summary>
        /// An absent or empty element attribute counts as an element; only a non-empty value other
        /// than "true" gives false.
        /// </summary>
        public bool GetIsElement()
        {
            return StringUtils.IsNullOrEmpty(this.element) || this.element.Equals("true");
        }
        public bool GetIsBuiltIn()
        {
            // Matches only the exact className "builtin".
            return !StringUtils.IsNullOrEmpty(this.className) && this.className.Equals("builtin");
        }
        public void ClearItems()
        {
            this.item = new Item[0];
        }

        /// <summary>
        /// Scans the items linearly by exact, case-sensitive name; the first match wins, and null
        /// means no match.
        /// </summary>
        public Item GetItem(string s)
        {
            Item[] list = this.item;
            int i = 0;
            while (i < list.Length)
            {
                Item item = (list[i]);
                if (item.GetName() == s)
                {
                    return item;
                }
                i++;
            }
            return null;
        }


	}
}
