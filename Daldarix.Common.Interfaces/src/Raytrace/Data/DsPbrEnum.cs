using System;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Value of a DSPBR enum parameter.
    /// </summary>
    [Serializable]
    public class DsPbrEnum : MdlEnum
    {
    }
}
