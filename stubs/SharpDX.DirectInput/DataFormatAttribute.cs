// Stand-in for SharpDX.DirectInput (not served): marks a struct as the raw data format of a custom device.
using System;

namespace SharpDX.DirectInput
{
    [AttributeUsage(AttributeTargets.Struct)]
    public class DataFormatAttribute : Attribute
    {
        public DataFormatAttribute(DataFormatFlag flags)
        {
            Flags = flags;
        }

        public DataFormatFlag Flags { get; private set; }
    }
}
