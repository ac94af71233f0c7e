/*
 * Collects parser diagnostics. Each report is formatted with its line, column and text and written
 * to ErrorStream. Every error raises Count, unlike a warning, so a caller can tell after parsing
 * whether the input failed. Syntax errors arrive as numeric codes and are turned into messages
 * here, while semantic errors arrive as ready text.
 */
using System;
using System.IO;


namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
public class Errors {
	public int Count { get; set; }            // number of errors detected
	public TextWriter ErrorStream { get; set; }      // error messages go to this stream
	public string ErrMsgFormat { get; set; }      // 0=line, 1=column, 2=text
    public Errors() {
		Count = 0;
		ErrorStream = Console.Out;
		ErrMsgFormat = "-- line {0} col {1}: {2}";
	}

	public virtual void SynErr (int line, int col, int n) {
		string s;
		// Codes 0 to 51 name the token that was expected, and codes 52 to 55 name a construct that
		// could not be matched. Any other code falls back to the word error followed by the
		// number, so code 60 prints "error 60".
		switch (n) {
			case 0: s = "EOF expected"; break;
			case 1: s = "integerliteral expected"; break;
			case 2: s = "floatliteral expected"; break;
			case 3: s = "variablename expected"; break;
			case 4: s = "float expected"; break;
			case 5: s = "float2 expected"; break;
			case 6: s = "float3 expected"; break;
			case 7: s = "float4 expected"; break;
			case 8: s = "int expected"; break;
			case 9: s = "int2 expected"; break;
			case 10: s = "int3 expected"; break;
			case 11: s = "int4 expected"; break;
			case 12: s = "mat22 expected"; break;
			case 13: s = "mat23 expected"; break;
			case 14: s = "mat24 expected"; break;
			case 15: s = "mat33 expected"; break;
			case 16: s = "mat34 expected"; break;
			case 17: s = "mat44 expected"; break;
			case 18: s = "Texture1D expected"; break;
			case 19: s = "Texture2D expected"; break;
			case 20: s = "Texture3D expected"; break;
			case 21: s = "TextureCube expected"; break;
			case 22: s = "SamplerState expected"; break;
			case 23: s = "bool expected"; break;
			case 24: s = "void expected"; break;
			case 25: s = "const expected"; break;
			case 26: s = "static expected"; break;
			case 27: s = "uniform expected"; break;
			case 28: s = "in expected"; break;
			case 29: s = "out expected"; break;
			case 30: s = "inout expected"; break;
			case 31: s = "cbuffer expected"; break;
			case 32: s = "tbuffer expected"; break;
			case 33: s = "compilefragment expected"; break;
			case 34: s = "vertexfragment expected"; break;
			case 35: s = "pixelfragment expected"; break;
			case 36: s = "Texture2D<float4> expected"; break;
			case 37: s = "RWTexture2D<float4> expected"; break;
			case 38: s = "uint expected"; break;
			case 39: s = "uint2 expected"; break;
			case 40: s = "uint3 expected"; break;
			case 41: s = "\"{\" expected"; break;
			case 42: s = "\"}\" expected"; break;
			case 43: s = "\":\" expected"; break;
			case 44: s = "\"(\" expected"; break;
			case 45: s = "\",\" expected"; break;
			case 46: s = "\")\" expected"; break;
			case 47: s = "\"[\" expected"; break;
			case 48: s = "\"]\" expected"; break;
			case 49: s = "\"=\" expected"; break;
			case 50: s = "\";\" expected"; break;
			case 51: s = "??? expected"; break;
			case 52: s = "invalid Type"; break;
			case 53: s = "invalid FragmentDeclaration"; break;
			case 54: s = "invalid Declaration"; break;
			case 55: s = "invalid Declaration"; break;
			default: s = "error " + n; break;
		}
		ErrorStream.WriteLine(ErrMsgFormat, line, col, s);
		// Count grows by one per report, so repeated reports at the same position are each
		// counted.
		Count++;
	}

	public virtual void SemErr (int line, int col, string s) {
		ErrorStream.WriteLine(ErrMsgFormat, line, col, s);
		Count++;
	}

	/// <summary>
	/// Messages without a position bypass ErrMsgFormat and are written exactly as given.
	/// </summary>
	public virtual void SemErr (string s) {
		ErrorStream.WriteLine(s);
		Count++;
	}

	/// <summary>
	/// Warnings use the same format but leave Count unchanged, so they never make a parse look
	/// failed.
	/// </summary>
	public virtual void Warning (int line, int col, string s) {
		ErrorStream.WriteLine(ErrMsgFormat, line, col, s);
	}

	public virtual void Warning(string s) {
		ErrorStream.WriteLine(s);
	}
} // Errors


}
