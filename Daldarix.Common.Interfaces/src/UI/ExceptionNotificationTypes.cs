/*
 * Lists the kinds of error a notification can report, with None as the last member.
 */
using System.Reflection;

namespace Daldarix.Common.Interfaces.UI
{
	[Obfuscation(Exclude = true)]
	public enum ExceptionNotificationTypes 
	{
		GeneralError,
		Import,
		Export,
		Licensing,
		Saving,
		Download,
		Rendering,
		None
	}
}
