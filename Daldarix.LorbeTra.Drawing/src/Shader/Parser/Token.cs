namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
/// <summary>
/// One lexical token. Pos counts bytes and CharPos counts characters, so the two differ once
/// multi-byte UTF-8 input appears.
/// </summary>
public class Token {
	public int Kind { get; set; }    // token kind
	public int Pos { get; set; }     // token position in bytes in the source text (starting at 0)
	public int CharPos { get; set; }  // token position in characters in the source text (starting at 0)
	public int Col { get; set; }     // token column (starting at 1)
	public int Line { get; set; }    // token line (starting at 1)
	public string Val { get; set; }     // token value
	/// <summary>
	/// Set when the next token is linked, so the last token in a chain has no successor.
	/// </summary>
	public Token Next { get; set; } // tokens are kept in linked list
}





}
