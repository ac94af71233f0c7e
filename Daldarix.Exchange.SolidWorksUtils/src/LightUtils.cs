/*
 * LightProps holds the settings of one light as plain public fields. CreateLightDataFromProps
 * copies each field into a new LightData, mostly by setting DefaultValue on LightData's own
 * sub-objects.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.SolidWorksUtils
{
    public class LightProps
    {
        public Float4 LightIntensity;
        public string LightName;
        public bool isActive;
        public LightData.LightType LightType;
        public Float3 LightDirection;
        public Float3 LightFocalPoint;
        public Float3 LightPosition;
        public float AreaSize;
        public float SpotAngleMax;
    }

    public static class LightUtils
    {
        public static LightData CreateLightDataFromProps(LightProps lightProps)
        {
            // The nested initializers assign to objects that LightData already holds, so they rely
            // on its constructor creating them; the name, active flag and type are plain
            // assignments.
            return new LightData
            {
                LightIntensity = { DefaultValue = lightProps.LightIntensity },
                Name = lightProps.LightName,
                Active = lightProps.isActive,
                Type = lightProps.LightType,
                LightPosition = { DefaultValue = lightProps.LightPosition },
                LightDirection = { DefaultValue = lightProps.LightDirection },
                LightFocalPoint = { DefaultValue = lightProps.LightFocalPoint },
                AreaSize = { DefaultValue = lightProps.AreaSize },
                SpotAngleMax = { DefaultValue = lightProps.SpotAngleMax },
            };
        }
    }
}
