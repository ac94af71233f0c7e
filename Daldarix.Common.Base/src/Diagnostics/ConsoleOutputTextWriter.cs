/*
 * Routes text written to this TextWriter into ConsoleOutput.Print. Single characters are buffered
 * and sent as one message at each line feed; whole strings are sent at once.
 */
using System;
using System.IO;
using System.Text;

namespace Daldarix.Common.Base.Diagnostics
{
    public class ConsoleOutputTextWriter : TextWriter
    {
        public override Encoding Encoding => null;

        private StringBuilder buffer = new StringBuilder();

        // This is called by Console.WriteLine
        public override void Write(char value)
        {
            // The line feed is not appended, so each printed line leaves it out.
            if (value == '\n')
            {
                ConsoleOutput.Print(buffer.ToString());
                buffer = new StringBuilder();
            }
            else
            {
                buffer.Append(value);
            }
            base.Write(value);
        }

        public override void Write(string value)
        {
            ConsoleOutput.Print(value);
        }
    }
}
