/*
 * Defines a callback that reports a headed message with one of four severity levels.
 */
using System.Reflection;

namespace Daldarix.Exchange.Common.Delegates {
	[Obfuscation(Exclude = true)]
	public enum MessageReportErrorLevel
	{
		Information,
		Warning,
		Error,
		FatalError
	}

	public delegate void MessageReportDelegate(string heading, string message, MessageReportErrorLevel messageReportErrorLevel);
}
