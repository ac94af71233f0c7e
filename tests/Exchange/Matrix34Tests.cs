/*
 * Composes a matrix with translation (1, 2, 3), rotation (0.3, 0.2, 0.1) and unit scale, then
 * expects Decompose to return the same rotation angles to four decimal places.
 */
using Daldarix.Exchange.Common.Types;
using Xunit;

namespace Daldarix.Tests.Exchange
{
	public class Matrix34Tests
	{
		[Fact]
		public void DecomposeGivesBackTheRotationComposeWasGiven()
		{
			Matrix34 matrix = Matrix34.Compose(new Float3(1, 2, 3), new Float3(0.3f, 0.2f, 0.1f), new Float3(1, 1, 1));

			Matrix34.Decompose(matrix, out Float3 translation, out Float3 rotation, out Float3 scaling);

			Assert.Equal(0.3f, rotation.X, 4);
			Assert.Equal(0.2f, rotation.Y, 4);
			Assert.Equal(0.1f, rotation.Z, 4);
		}
	}
}
