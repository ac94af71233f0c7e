using System;
using System.IO;
using System.Text;
using System.Collections.Generic;


namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
/// <summary>
/// Splits the shader listing into tokens. Token kinds are numbered as in Errors.SynErr: 0 is the
/// end of file, 1 to 3 are literals and names, 4 to 40 keywords, 41 to 50 punctuation and 51
/// any other character. Comments and preprocessor lines are skipped.
/// </summary>
public class Scanner {
	const char EOL = '\n';
	const int eofSym = 0;
	const int noSym = 51;

	static readonly string[] keywordTexts = {
		"float", "float2", "float3", "float4", "int", "int2", "int3", "int4",
		"float2x2", "float2x3", "float2x4", "float3x3", "float3x4", "float4x4",
		"Texture1D", "Texture2D", "Texture3D", "TextureCube", "SamplerState", "bool", "void",
		"const", "static", "uniform", "in", "out", "inout", "cbuffer", "tbuffer",
		"compilefragment", "vertexfragment", "pixelfragment",
		"Texture2D<float4>", "RWTexture2D<float4>", "uint", "uint2", "uint3" };

	const string punctuation = "{}:(,)[]=;";

	static readonly Dictionary<string, int> keywords = new Dictionary<string, int>();

	static Scanner() {
		// Keywords are kinds 4 onwards, in the order of keywordTexts.
		for (int i = 0; i < keywordTexts.Length; i++) keywords[keywordTexts[i]] = i + 4;
	}

	public Buffer buffer; // scanner buffer

	int ch;       // current input character
	int pos;      // byte position of current character
	int charPos;  // position by unicode characters starting with 0
	int col;      // column number of current character
	int line;     // line number of current character

	public Scanner(Stream s) {
		buffer = new Buffer(s, true);
		Init();
	}

	void Init() {
		pos = -1; line = 1; col = 0; charPos = -1;
		// A UTF-8 byte order mark is skipped and switches to decoding code points.
		if (buffer.Read() == 0xEF && buffer.Read() == 0xBB && buffer.Read() == 0xBF) {
			buffer = new UTF8Buffer(buffer);
		} else {
			buffer.Pos = 0;
		}
		NextCh();
	}

	void NextCh() {
		pos = buffer.Pos;
		ch = buffer.Read(); col++; charPos++;
		// A lone carriage return ends a line too.
		if (ch == '\r' && buffer.Peek() != '\n') ch = EOL;
		if (ch == EOL) { line++; col = 0; }
	}

	bool IsLetter(int c) {
		return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c == '_';
	}

	bool IsDigit(int c) {
		return c >= '0' && c <= '9';
	}

	void SkipToEndOfLine() {
		while (ch != EOL && ch != Buffer.EOF) NextCh();
	}

	void SkipBlockComment() {
		NextCh(); NextCh();
		while (ch != Buffer.EOF) {
			if (ch == '*' && buffer.Peek() == '/') { NextCh(); NextCh(); return; }
			NextCh();
		}
	}

	/// <summary>
	/// Takes the text right after the current name when it is exactly suffix, as in
	/// "Texture2D&lt;float4&gt;"; otherwise the position is left as it was.
	/// </summary>
	bool TakeSuffix(string suffix) {
		int savedBufferPos = buffer.Pos, savedCh = ch, savedPos = pos, savedCharPos = charPos, savedCol = col, savedLine = line;
		foreach (char c in suffix) {
			if (ch != c) {
				buffer.Pos = savedBufferPos; ch = savedCh; pos = savedPos; charPos = savedCharPos; col = savedCol; line = savedLine;
				return false;
			}
			NextCh();
		}
		return true;
	}

	Token NextToken() {
		for (;;) {
			while (ch == ' ' || ch >= 9 && ch <= 10 || ch == 13) NextCh();
			if (ch == '/' && buffer.Peek() == '/') SkipToEndOfLine();
			else if (ch == '/' && buffer.Peek() == '*') SkipBlockComment();
			else if (ch == '#') SkipToEndOfLine();
			else break;
		}
		Token t = new Token { Pos = pos, CharPos = charPos, Col = col, Line = line };
		StringBuilder tval = new StringBuilder();
		if (ch == Buffer.EOF) {
			t.Kind = eofSym;
		} else if (IsLetter(ch)) {
			while (IsLetter(ch) || IsDigit(ch)) { tval.Append((char)ch); NextCh(); }
			string name = tval.ToString();
			if ((name == "Texture2D" || name == "RWTexture2D") && TakeSuffix("<float4>")) tval.Append("<float4>");
			int kind;
			t.Kind = keywords.TryGetValue(tval.ToString(), out kind) ? kind : 3;
		} else if (IsDigit(ch) || ch == '.' && IsDigit(buffer.Peek())) {
			bool isFloat = false;
			while (IsDigit(ch) || IsLetter(ch) || ch == '.') {
				// An exponent sign belongs to the number, as in 1.0e-3.
				if (ch == '.' || (ch == 'e' || ch == 'E') && !tval.ToString().StartsWith("0x")) isFloat = true;
				tval.Append((char)ch); NextCh();
				if ((ch == '-' || ch == '+') && isFloat && (tval[tval.Length - 1] == 'e' || tval[tval.Length - 1] == 'E')) { tval.Append((char)ch); NextCh(); }
			}
			t.Kind = isFloat ? 2 : 1;
		} else {
			int index = punctuation.IndexOf((char)ch);
			t.Kind = index >= 0 ? index + 41 : noSym;
			tval.Append((char)ch); NextCh();
		}
		t.Val = tval.ToString();
		return t;
	}

	/// <summary>
	/// Gives the next token of the source; at the end it keeps giving an end-of-file token.
	/// </summary>
	public Token Scan() {
		return NextToken();
	}
}


}
