/*
 * Holds a 4x4 float matrix as a flat 16-element array and tests whether it is exactly the
 * identity.
 */
using com.daldarix.bipdef;

namespace com.daldarix.biparser.dalifile.dalelements {
    public class Matrix {

        //---------------------------------------------
        public bool IsIdentity() {
            for (int i = 0; i < 16; i++) {
                // The diagonal is where i & 3 equals i >> 2, which holds for i = 0, 5, 10 and 15;
                // those entries must be exactly 1, and all others exactly 0.
                var ident = ((i & 3) == (i >> 2)) ? 1.0f : 0.0f;
                if (M[i] != ident)
                    return false;
            }
            return true;
        }

        public float[] M = new float[16];
    }
}
