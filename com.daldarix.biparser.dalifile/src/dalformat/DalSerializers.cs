/*
 * Serializer units that read and write a line-based text format. The root unit scans the input
 * until end of file and skips lines that start with "//". At each other position it hands parsing
 * to the serializer unit of the first non-meta item whose name matches, and adds the result as an
 * option on a RootElement. Writing reverses this: each option goes out as its item name, a space
 * and its value, one per line.
 */
using System;
using com.daldarix.bipplatform;
using com.daldarix.bipdef;
using com.daldarix.biparser.dalifile.dalelements;

namespace com.daldarix.biparser.dalifile.dalformat
{
	internal class RenderInstructionSerializerUnit : ItemSerializerUnit 
	{
		public		RenderInstructionSerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer,definition)		
		{
		}
		
 		/// <summary>
 		/// Consumes no input and always returns a new RenderInstruction.
 		/// </summary>
 		public override TypedValue	Parse(Element parent)
		{
			return Wrap(new RenderInstruction());
		}
 
		/// <summary>
		/// Emits no value text.
		/// </summary>
		public override void Write(BipStreamWriter writer, OptionValue ov)
		{
		}

	}
	
	
	internal class	StringSerializerUnit : ItemSerializerUnit
	{
		public 			StringSerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer, definition)		
		{
		}
		
		
		public override TypedValue	Parse(Element parent)
		{
			GetSerializer().AdvanceToNonSpace();
			// A leading double quote selects quoted-string reading; anything else is read as a
			// single word.
			if (GetSerializer().GetCurrentByte() == '"')
				return Wrap( GetSerializer().ReadQuotedString() );
			else
				return Wrap( GetSerializer().ReadWord() );
		}
		
		public override void Write(BipStreamWriter writer, OptionValue ov)
		{
			string str=(string ) ov.GetValue();
			// Quotes are trimmed first and then added back, so a value that already carries quotes
			// is not double-quoted.
			str=StringUtils.Trim(str,"\"");
			writer.Write("\"{0}\"", str);
		}
		
	}	


	
	public class RootSerializerUnit : GenericSerializerUnitBase
	{
		public 		RootSerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer,definition)		
		{
		}
		
		
		
		public override TypedValue Parse(Element parent)
		{
			RootElement rootElement = new RootElement(GetDefinition());
			DaliSerializer daliSerializer=GetSerializer();

			do
			{
				daliSerializer.AdvanceToNonSpace();
				// Two slashes begin a comment, so the rest of the line is skipped.
				if (daliSerializer.GetCurrentByte() == '/' && daliSerializer.PeekNextByte() == '/')
				{
					daliSerializer.NextLine();
				} 
				else 
				{
					daliSerializer.AdvanceToNonSpace();
					bool found=false;
					// Items are tried in definition order, and the first match wins.
					foreach(Item item in GetDefinition().GetItems())
					{
						if (!item.GetIsMeta() &&  daliSerializer.Match(item.GetNameInBytes()))
						{
							TypedValue tv = null;
							try
							{
								tv=((IItemSerializerUnit)item.GetSerializerUnit()).Parse(rootElement);
								rootElement.AddOption(item.GetName(), item, tv);	
							}
							catch (Exception ex)
							{
								// Any failure in an item's unit is rethrown with that item's name
								// added.
								throw daliSerializer.CreateError(ex, "Caught error parsing {0} of root element",item.GetName());
							}
							found=true;
							break;
						}
					}
					if (!found)
					{
						// Text matching no item name ends the parse with an error.
						throw daliSerializer.CreateError("Unknown member.");
					}
				}					
				daliSerializer.AdvanceToNonSpace();
			} while (!daliSerializer.GetEOF());
			return Wrap(rootElement);
		}
		

		public void Write(BipStreamWriter writer, Element el)
		{
			foreach(OptionValue o in el.GetOptions())
			{
				writer.Write("{0} ",o.GetItem().GetName());
				IItemSerializerUnit item=GetSerializer().GetParser(o.GetDefinition().GetName());
				item.Write(writer, o);
				writer.WriteLine();
			}
		}	
	}
	
}
