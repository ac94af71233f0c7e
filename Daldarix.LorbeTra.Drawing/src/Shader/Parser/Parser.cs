using System;
using System.Collections.Generic;


namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
/// <summary>
/// Reads the outer declarations of a preprocessed shader listing: functions with their parameters
/// and body positions, and variables. Declarations inside cbuffer and tbuffer blocks count as
/// outer ones. A declaration that cannot be read is reported to errors and skipped.
/// </summary>
public class Parser {
	public const int _EOF = 0;
	public const int _integerliteral = 1;
	public const int _variablename = 3;
	public const int _float = 4;
	public const int _void = 24;
	public const int _const = 25;
	public const int _static = 26;
	public const int _uniform = 27;
	public const int _in = 28;
	public const int _out = 29;
	public const int _inout = 30;
	public const int _cbuffer = 31;
	public const int _tbuffer = 32;
	public const int _compilefragment = 33;
	public const int _pixelfragment = 35;
	public const int _Texture2D_float4 = 36;
	public const int _uint3 = 40;
	public const int _lbrace = 41;
	public const int _rbrace = 42;
	public const int _colon = 43;
	public const int _lparen = 44;
	public const int _comma = 45;
	public const int _rparen = 46;
	public const int _lbrack = 47;
	public const int _rbrack = 48;
	public const int _assign = 49;
	public const int _semicolon = 50;
	const int minErrDist = 2;

	public Scanner scanner;
	public Errors errors;

	public Token t;    // last recognized token
	public Token la;   // lookahead token
	int errDist = minErrDist;

	public Dictionary<string, HlslFunction> Functions { get; } = new Dictionary<string, HlslFunction>();

	public Dictionary<string, HlslVariable> Variables { get; } = new Dictionary<string, HlslVariable>();

	public Parser(Scanner scanner) {
		this.scanner = scanner;
		errors = new Errors();
	}

	void SynErr(int n) {
		if (errDist >= minErrDist) errors.SynErr(la.Line, la.Col, n);
		errDist = 0;
	}

	void Get() {
		t = la;
		la = scanner.Scan();
		errDist++;
	}

	void Expect(int n) {
		if (la.Kind == n) Get(); else SynErr(n);
	}

	public void Parse() {
		la = new Token { Val = "" };
		Get();
		while (la.Kind != _EOF) Declaration();
		Expect(_EOF);
	}

	/// <summary>
	/// Type keywords are kinds 4 to 24 and 36 to 40, in the order of HlslType.
	/// </summary>
	bool StartOfType(int kind) {
		return kind >= _float && kind <= _void || kind >= _Texture2D_float4 && kind <= _uint3;
	}

	HlslType Type() {
		int kind = la.Kind;
		if (!StartOfType(kind)) { SynErr(52); return HlslType.Void; }
		Get();
		return kind <= _void ? (HlslType)(kind - _float) : (HlslType)(kind - _Texture2D_float4 + (int)HlslType.Texture2D_float4);
	}

	/// <summary>
	/// Takes a { } block with the blocks inside it; t is its closing brace afterwards.
	/// </summary>
	void Block() {
		Expect(_lbrace);
		while (la.Kind != _rbrace && la.Kind != _EOF) {
			if (la.Kind == _lbrace) Block(); else Get();
		}
		Expect(_rbrace);
	}

	/// <summary>
	/// Takes a [ ] group such as an array size or an attribute.
	/// </summary>
	void Brackets() {
		Expect(_lbrack);
		while (la.Kind != _rbrack && la.Kind != _EOF) Get();
		Expect(_rbrack);
	}

	/// <summary>
	/// Passes over a declaration that was not understood: up to its semicolon, or to the end of
	/// its block.
	/// </summary>
	void SkipDeclaration() {
		while (la.Kind != _EOF) {
			if (la.Kind == _semicolon) { Get(); return; }
			if (la.Kind == _lbrace) {
				Block();
				if (la.Kind == _semicolon) Get();
				return;
			}
			Get();
		}
	}

	void Declaration() {
		if (la.Kind == _semicolon) { Get(); return; }
		if (la.Kind == _lbrack) { Brackets(); return; }
		if (la.Kind == _cbuffer || la.Kind == _tbuffer) {
			Get();
			while (la.Kind != _lbrace && la.Kind != _EOF) Get();
			Expect(_lbrace);
			while (la.Kind != _rbrace && la.Kind != _EOF) Declaration();
			Expect(_rbrace);
			return;
		}
		// The fragment keywords only mark a declaration; its text starts after them.
		while (la.Kind >= _compilefragment && la.Kind <= _pixelfragment) Get();
		int start = la.Pos;
		HlslCompleteType type = new HlslCompleteType();
		while (la.Kind == _static || la.Kind == _const || la.Kind == _uniform) {
			if (la.Kind == _static) type.IsStatic = true;
			if (la.Kind == _const) type.IsConst = true;
			Get();
		}
		if (!StartOfType(la.Kind)) { SynErr(54); SkipDeclaration(); return; }
		type.Type = Type();
		if (la.Kind != _variablename) { SynErr(55); SkipDeclaration(); return; }
		Get();
		string name = t.Val;
		if (la.Kind == _lparen) FunctionDeclaration(type, name, start);
		else VariableDeclaration(type, name, start);
	}

	void FunctionDeclaration(HlslCompleteType type, string name, int start) {
		HlslFunction func = new HlslFunction { Type = type, Name = name, StartPosition = start };
		Expect(_lparen);
		if (la.Kind != _rparen) {
			Argument(func);
			while (la.Kind == _comma) { Get(); Argument(func); }
		}
		Expect(_rparen);
		if (la.Kind == _colon) { Get(); Expect(_variablename); }
		if (la.Kind == _semicolon) { Get(); return; }
		if (la.Kind != _lbrace) { SynErr(53); SkipDeclaration(); return; }
		func.BodyIndexStart = la.Pos;
		Block();
		func.BodyIndexEnd = t.Pos;
		func.EndPosition = t.Pos;
		Functions[name] = func;
	}

	void Argument(HlslFunction func) {
		HlslArgument arg = new HlslArgument { Type = new HlslCompleteType() };
		for (;;) {
			if (la.Kind == _uniform) arg.Uniform = true;
			else if (la.Kind == _in) arg.PassType = HlslPassType.In;
			else if (la.Kind == _out) arg.PassType = HlslPassType.Out;
			else if (la.Kind == _inout) arg.PassType = HlslPassType.InOut;
			else if (la.Kind == _const) arg.Type.IsConst = true;
			else if (la.Kind == _static) arg.Type.IsStatic = true;
			else break;
			Get();
		}
		arg.Type.Type = Type();
		Expect(_variablename);
		arg.Name = t.Val;
		if (la.Kind == _lbrack) Brackets();
		if (la.Kind == _colon) {
			Get();
			Expect(_variablename);
			arg.Semantic.FromString(t.Val);
		}
		// A default value runs to the next parameter.
		while (la.Kind != _comma && la.Kind != _rparen && la.Kind != _EOF) Get();
		func.Arguments.Add(arg);
	}

	void VariableDeclaration(HlslCompleteType type, string name, int start) {
		HlslVariable variable = new HlslVariable { Type = type, Name = name, StartPosition = start };
		if (la.Kind == _lbrack) {
			Get();
			if (la.Kind == _integerliteral) {
				Get();
				int length;
				int.TryParse(t.Val, out length);
				variable.ArrayLength = length;
			}
			while (la.Kind != _rbrack && la.Kind != _EOF) Get();
			Expect(_rbrack);
		}
		// Registers, semantics, state blocks and initial values run to the semicolon.
		while (la.Kind != _semicolon && la.Kind != _EOF) {
			if (la.Kind == _lbrace) Block(); else Get();
		}
		Expect(_semicolon);
		variable.EndPosition = t.Pos;
		Variables[name] = variable;
	}
}


}
