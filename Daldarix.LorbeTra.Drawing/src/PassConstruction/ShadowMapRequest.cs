/*
 * Holds one mutable, publicly assigned light-data reference for shadow-map pass construction.
 */
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    internal class ShadowMapRequest 
    {
        public ILightData lightData;
    }
}
