using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// The steps of the clown filter post process; Total_Num_Steps is their count.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum ClownFilterSteps
    {
        Write_ClownMap,
        Total_Num_Steps
    }
}
