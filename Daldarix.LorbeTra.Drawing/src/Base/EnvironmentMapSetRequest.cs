/*
 * Flags describing which environment map data a caller asks for.
 */
namespace Daldarix.LorbeTra.Drawing.Base
{
    using Daldarix.Common.Graphics;

    public struct EnvironmentMapSetRequest
    {
        public bool RequestReflection;
        public bool RequestIBLDiffuse;
        public bool RequestIBLSpecular;
        public bool RequestPRTDiffuse;
        public bool RequestPBR;
        public float IBLSpecularRoughness; // For PBR IBL

        /// <summary>
        /// RequestPBR and IBLSpecularRoughness are not checked, so a request that sets only
        /// RequestPBR counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return (!RequestReflection && !RequestIBLSpecular && !RequestIBLDiffuse && !RequestPRTDiffuse);
        }
    }
}
