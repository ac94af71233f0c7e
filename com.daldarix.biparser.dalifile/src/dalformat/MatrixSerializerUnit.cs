namespace com.daldarix.biparser.dalifile.dalformat
{
	using System;

	using Definition = com.daldarix.bipdef.Definition;

	using BipStreamWriter = com.daldarix.bipplatform.BipStreamWriter;

	using ArrayElement = com.daldarix.biparser.dalifile.dalelements.ArrayElement;
	using Element = com.daldarix.biparser.dalifile.dalelements.Element;
	using Matrix = com.daldarix.biparser.dalifile.dalelements.Matrix;
	using OptionValue = com.daldarix.biparser.dalifile.dalelements.OptionValue;
	using TypedValue = com.daldarix.biparser.dalifile.dalelements.TypedValue;

	/// <summary>
	/// Parser and serializer unit for a 4x4 transformation table.
	/// 
	/// <pre>
	/// &lt;name&gt; &lt;m00&gt; &lt;m01&gt; &lt;m02&gt; &lt;m03&gt; &lt;m04&gt; &lt;m05&gt; &lt;m06&gt; &lt;m07&gt; &lt;m08&gt; &lt;m09&gt; &lt;m10&gt; &lt;m11&gt; &lt;m12&gt; &lt;m13&gt; &lt;m14&gt; &lt;m15&gt;</pre>
	/// 
	/// </summary>
	internal class MatrixSerializerUnit : ItemSerializerUnit
	{
		public MatrixSerializerUnit(DaliSerializer daliSerializer, Definition definition) : base(daliSerializer, definition)
		{
		}

		public override TypedValue Parse(Element parent)
		{
			Matrix matrix = new Matrix();

			try
			{
				// If any of the 16 reads fails, the values already read are thrown away.
				for (int i = 0; i < 16; i++)
				{
					matrix.M[i] = GetSerializer().ReadFloat();
				}
			}
			catch (FormatException)
			{
				/*
				 * FormatException gets caught because the old format used the name of the
				 * matrix and specified it as 'Matrix name { ... } so we assume that there
				 * is no transform there. If that fails then we will read past that line.
				 */

				matrix = new Matrix();
				// In the flat 16-value array the index is row*4+col, so 0, 5, 10 and 15 are the
				// diagonal. The result is the identity matrix.
				matrix.M[0] = 1f;
				matrix.M[5] = 1f;
				matrix.M[10] = 1f;
				matrix.M[15] = 1f;
				// Skips the rest of the line so the remaining tokens are not read as the next
				// item.
				GetSerializer().NextLine();
				return Wrap(matrix);
			}

			return Wrap(matrix);
		}

		public override void Write(BipStreamWriter writer, OptionValue ov)
		{
			Matrix m = (Matrix) ov.GetValue();

			for (int i = 0; i < 16; i++)
			{
				// Every value gets a leading space, which separates it from the name and from the
				// previous value. Values are written in index order 0 to 15, the same order Parse
				// reads them.
				writer.Write(" {0}", m.M[i]);
			}
		}
	}
}
