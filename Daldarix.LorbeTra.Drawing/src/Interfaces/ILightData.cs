/*
 * Describes one light as a set of values keyed by a Guid, mixing two-, three- and four-component
 * vectors with plain floats. Every member has a setter, so any holder can change a light in place.
 */
using System;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    public interface ILightData
    {
        System.Guid LightID { get; set; }
        Daldarix.LorbeTra.Drawing.Shader.Base.LightType LightType { get; set; }

        Daldarix.Common.Base.Types.Float3 LightPosition { get; set; }
        Daldarix.Common.Base.Types.Float3 LightDirection { get; set; }
        Daldarix.Common.Base.Types.Float4 LightIntensity { get; set; }
        Daldarix.Common.Base.Types.Float2 LightSamplePoint { get; set; }
        Daldarix.Common.Base.Types.Float3 LightAttenuation { get; set; }
        Daldarix.Common.Base.Types.Float3 LightFocus { get; set; }
        float SpotLightMinAngle { get; set; }
        float SpotLightMaxAngle { get; set; }
    }
}
