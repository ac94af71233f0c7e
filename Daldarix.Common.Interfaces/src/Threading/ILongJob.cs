using System.Reflection;

namespace Daldarix.Common.Interfaces.Threading
{
	/// <summary>
	/// A job started by <see cref="ILongJobManager"/>.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface ILongJob
	{
	}
}
