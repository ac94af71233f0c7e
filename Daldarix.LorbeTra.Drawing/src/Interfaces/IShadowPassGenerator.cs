/*
 * Hands out a shadow map set for a light on a device context and builds the shadow passes for a
 * frame, with ShadowEnabled as a settable switch.
 */
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IShadowPassGenerator
    {

        bool ShadowEnabled { get; set; }

        IShadowMapSet RequestShadowMap(ILightData lightData, IDeviceContext deviceContext);

        IPassSequence GeneratePasses(BaseFrameContext frame);
    }
}
