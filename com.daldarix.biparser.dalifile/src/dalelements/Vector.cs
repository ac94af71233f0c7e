/*
 * Holds three floats in a public array created with each instance.
 */
namespace com.daldarix.biparser.dalifile.dalelements {
	public class Vector {
		public float[] V = new float[3];
	}
}
