using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// The steps of the alpha out post process; Total_Num_Steps is their count.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum AlphaOutPostPassSteps
    {
        Write_Alpha_Out,
        Total_Num_Steps
    }
}
