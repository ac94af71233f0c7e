using System;
using System.IO;


namespace Daldarix.LorbeTra.Drawing.Shader.Parser {
/// <summary>
/// Holds the whole source as bytes and hands them out one per Read call; Pos is the byte
/// position of the next Read.
/// </summary>
public class Buffer {
	public const int EOF = char.MaxValue + 1;

	private readonly byte[] buf;
	private int bufPos;

	public Buffer(Stream s, bool isUserStream) {
		MemoryStream ms = new MemoryStream();
		s.CopyTo(ms);
		buf = ms.ToArray();
		if (!isUserStream) s.Close();
	}

	public Buffer(Buffer b) {
		buf = b.buf;
		bufPos = b.bufPos;
	}

	public virtual int Read() {
		return bufPos < buf.Length ? buf[bufPos++] : EOF;
	}

	public int Peek() {
		int curPos = Pos;
		int ch = Read();
		Pos = curPos;
		return ch;
	}

	public int Pos {
		get { return bufPos; }
		set { bufPos = Math.Max(0, Math.Min(value, buf.Length)); }
	}
}


}
