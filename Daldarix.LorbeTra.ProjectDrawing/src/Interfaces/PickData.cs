/*
 * Carries the result of a pick query: a hit flag plus Float3 normal, position and eye values.
 */
using System.Reflection;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.ProjectDrawing.Interfaces
{
	[Obfuscation(Exclude = true)]
	public class PickData
	{
		public bool HitSomething { get; set; }

		public Float3 Normal { get; set; }

		public Float3 Position { get; set; }

		public Float3 Eye { get; set; }
	}
}
