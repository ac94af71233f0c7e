/*
 * Wraps an IndentedTextWriter to emit indented text, formatting every value with the invariant
 * culture so output does not depend on the machine's locale. The path-and-indent constructor opens
 * the file itself with ASCII encoding and LF line endings; the other two constructors wrap a
 * caller's TextWriter. WriteBinary bypasses the text layers and writes bytes straight to the
 * underlying stream, so it flushes pending text first to keep text and bytes in order.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Text;


namespace com.daldarix.bipplatform
{
    public class BipStreamWriter
    {
        private readonly IndentedTextWriter writer;
        /// <summary>
        /// Set only by the path constructor; it stays null when a caller's TextWriter is wrapped.
        /// </summary>
        private StreamWriter baseWriter;

        public BipStreamWriter(string path, string indent)
        {
            // no BOM, important to use the same ASCII encoding everywhere, otherwise we get random issues with compare.
            baseWriter = new StreamWriter(path, false, Encoding.ASCII);
            // Set before wrapping, so lines end in a single LF on every platform.
            baseWriter.NewLine = "\n";
            writer = new IndentedTextWriter(baseWriter, indent);
        }

        public BipStreamWriter(TextWriter inner)
        {
            // Uses IndentedTextWriter's default tab string for each indent level.
            writer = new IndentedTextWriter(inner);
        }

        public BipStreamWriter(TextWriter inner, string tabstring)
        {
            writer = new IndentedTextWriter(inner, tabstring);
        }


        public void SetIndent(int value)
        {
            // Each new line is prefixed with the tab string repeated this many times.
            writer.Indent = value;
        }

        public int GetIndent()
        {
            return writer.Indent;
        }

        public void SetNewLine(string value)
        {
            writer.NewLine = value;
        }

        public string GetNewLine()
        {
            return writer.NewLine;
        }

        #region Write Methods

        /// <summary>
        /// Writes a string with format arguments
        /// </summary>
        /// <param name="s">the format string</param>
        /// <param name="args">the formatting arguments</param>
        public void Write(string s, params object[] args)
        {
            // The text always goes through string.Format, so literal braces must be doubled even
            // when no arguments are passed.
            writer.Write(string.Format(CultureInfo.InvariantCulture, s, args));
        }

        public void Write(object o)
        {
            // Invariant conversion writes 1.5 as "1.5" regardless of the current locale.
            writer.Write(Convert.ToString(o, CultureInfo.InvariantCulture));
        }

        public void Flush()
        {
            // the write method of indent is not well behaved so we have to flush all
            // layers to force things to actually go into the stream.
            writer.Flush();
            writer.InnerWriter.Flush();
        }

        public void WriteBinary(byte[] b, int start, int count)
        {
            writer.Flush();
            writer.InnerWriter.Flush();

            // This cast throws InvalidCastException when the wrapped writer is not a StreamWriter,
            // for example a StringWriter passed to a constructor.
            StreamWriter sw = (StreamWriter)writer.InnerWriter;
            Stream str = sw.BaseStream;
            str.Write(b, start, count);
            str.Flush();
        }
        #endregion
        #region WriteLine Methods

        public void WriteLine(string s, params object[] args)
        {
            writer.WriteLine(string.Format(CultureInfo.InvariantCulture, s, args));
        }

        /// <summary>
        /// Passes s unformatted, so braces are written literally, unlike the params overload.
        /// </summary>
        public void WriteLine(string s)
        {
            writer.WriteLine(s);
        }

        public void WriteLine()
        {
            writer.WriteLine();
        }
        #endregion

        public void Close()
        {
            // Closing the indented writer also closes the inner writer and its file.
            writer.Close();
        }
    }
}
