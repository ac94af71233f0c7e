/*
 * Declares a formation yielding matrices by t or by x, y, z, plus item counts.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.Manipulate
{
	public interface IModelFormation
	{
		Matrix34 GetMatrix(float t);
        Matrix34 GetMatrix(float x, float y, float z);
        Int3 ItemCount { get; }
	}
}
