/*
 * Parses an option whose value is a quoted type name, then has the serializer parse what follows
 * according to that name.
 */
using System;

namespace com.daldarix.biparser.dalifile.dalformat {
	class OptionSerializerUnit:ItemSerializerUnit {

		//========================================================================
		public bool UseNewStrictParser = true;

		//========================================================================
		public OptionSerializerUnit(DaliSerializer daliSerializer, bipdef.Definition definition) : base(daliSerializer, definition) {
		}

    	//========================================================================
	    public override dalelements.TypedValue Parse(dalelements.Element parent) {
		    DaliSerializer serializer = GetSerializer();

			serializer.AdvanceToNonSpace();
			if (serializer.GetCurrentByte() != '"')
				throw serializer.CreateError("Expected quoted string");

		    string value = serializer.ReadQuotedString();
		    serializer.AdvanceToNonSpace();

		    // Quotes are trimmed so the type name is looked up bare.
		    value = bipplatform.StringUtils.Trim(value, "\"");
		    return serializer.ParseType(value, parent);
    	}
	}
}
