/*
 * Marks a collection change as an apply, an undo, or neither.
 */
using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
	[Obfuscation(Exclude = true)]
	public enum ChangeType
	{
		NotApplicable,
		Apply,
		Undo
	}
}
