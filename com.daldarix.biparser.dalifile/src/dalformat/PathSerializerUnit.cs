/*
 * Parses a string through the string unit and wraps it as a PathItem of the kind given at
 * construction, which is General by default. When writing, it emits the path in double quotes.
 */
using com.daldarix.biparser.dalifile.dalelements;

namespace com.daldarix.biparser.dalifile.dalformat {
	class PathSerializerUnit : StringSerializerUnit {
		private readonly dalelements.PathItemKind kind;

		//======================================================
		public PathSerializerUnit(DaliSerializer daliSerializer, bipdef.Definition definition)
			: this(daliSerializer, dalelements.PathItemKind.General, definition) {
		}

		//======================================================
		public PathSerializerUnit(DaliSerializer daliSerializer, dalelements.PathItemKind kind, 
																			bipdef.Definition definition) : base(daliSerializer, definition) {
			this.kind = kind;
		}

		//======================================================
		public override dalelements.TypedValue Parse(dalelements.Element parent) {
			var val = (string) base.Parse(parent).GetValue();
		    // A null string gives a null result instead of a wrapped path.
		    if (val != null) {
			    return Wrap(new dalelements.PathItem(val, kind));
		    }
		    return null;
	    }

		//======================================================
		public override void Write(bipplatform.BipStreamWriter writer, OptionValue ov) {
			var pi = (PathItem) ov.GetValue();
			var path = pi.GetPath();
			// Quotes are trimmed first, so a stored path that kept its quotes is not written with
			// doubled quotes.
			path = bipplatform.StringUtils.Trim(path, "\"");
			writer.Write("\"{0}\"", path);
		}
	}
}
