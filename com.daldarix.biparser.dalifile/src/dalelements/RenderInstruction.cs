/*
 * Declares a class with no state and only a parameterless constructor.
 */
namespace com.daldarix.biparser.dalifile.dalelements {
    public class RenderInstruction {

        //---------------------------------------------
        public RenderInstruction() {
        }

    }
}
