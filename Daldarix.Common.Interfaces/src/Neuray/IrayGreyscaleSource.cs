namespace Daldarix.Common.Interfaces.Neuray
{
    /**
            Converts information in the texture to a greyscale values. */
    public enum IrayGreyscaleSource
    {
        /// <summary>
        /// Names the texture data reduced to one greyscale value.
        /// </summary>
        Alpha,   
        Average,   
        Luminance,  
        Maximum,
    };
}
