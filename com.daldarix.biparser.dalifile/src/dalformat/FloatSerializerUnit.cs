namespace com.daldarix.biparser.dalifile.dalformat
{
	using Definition = com.daldarix.bipdef.Definition;

	using BipStreamWriter = com.daldarix.bipplatform.BipStreamWriter;
	using Element = com.daldarix.biparser.dalifile.dalelements.Element;
	using OptionValue = com.daldarix.biparser.dalifile.dalelements.OptionValue;
	using TypedValue = com.daldarix.biparser.dalifile.dalelements.TypedValue;

	/// <summary>
	/// Parser and serializer unit for a float value for a float item.
	/// 
	/// <pre>
	/// &lt;name&gt; &lt;value&gt;</pre>
	/// 
	/// </summary>
	internal class FloatSerializerUnit : ItemSerializerUnit
	{
		public FloatSerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer, definition)
		{
		}

		/// <summary>
		/// Reads the one number after the name. This class does not override Write, so writing is
		/// left to ItemSerializerUnit.
		/// </summary>
		public override TypedValue Parse(Element parent)
		{
			return Wrap(GetSerializer().ReadFloat());
		}
	}
}
