/*
 * Turns the light sources of a SolidWorks model into light data models. Build asks the model for
 * its light count, reads each light's raw property array and hands it to GetLightProps.
 * GetLightProps decodes a type code and fills only the fields that type uses, returning null for
 * types it rejects; Build drops those. Each accepted light goes through LightUtils and then the
 * injected LightBuilder, and the results keep the model's order.
 */
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Import.Builders;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.SolidWorksUtils;
using Daldarix.Common.Import.Utility;

namespace SolidWorks.Visualize.Implementation.Build
{
    public class BuildLight
    {
        /// <summary>
        /// Injected builder that makes the final ILightDataModel for each accepted light; the same
        /// instance serves every Build call.
        /// </summary>
        private readonly LightBuilder _swLightBuilder;

        public BuildLight(LightBuilder swLightBuilder)
        {
            _swLightBuilder = swLightBuilder;
        }

        public List<ILightDataModel> Build(SolidWorks.Interop.sldworks.ModelDoc2 swModel)
        {
            // Empty when the model reports zero lights; otherwise it holds one entry per light
            // whose type GetLightProps accepts, so it can be shorter than lightCount.
            var lightDataModels = new List<ILightDataModel>(); 
            var lightCount = swModel.GetLightSourceCount();
            for (var i = 0; i < lightCount; i++)
            {
                dynamic swModelDynamic = swModel;
                // The model is indexed late-bound through dynamic to fetch the property array of
                // light i; the cast requires the result to be a double array.
                var vLightProp = (double[])swModelDynamic[i];
                var lightProps = GetLightProps(vLightProp);
                if (lightProps == null)
                {
                    continue;
                }
                var lightData = LightUtils.CreateLightDataFromProps(lightProps);
                lightDataModels.Add(_swLightBuilder.BuildLight(lightData));
            }

            return lightDataModels;
        }

        private LightProps GetLightProps(double[] vLightProp)
        {
            // Reads the raw bits of the first element as a 64-bit integer rather than converting
            // its numeric value. A double whose bit pattern is the integer 2 yields type 2, even
            // though its value is a tiny denormal and not 2.0.
            var lightType = System.BitConverter.ToUInt64(System.BitConverter.GetBytes(vLightProp[0]), 0);
            var lightProp = new LightProps();
            // Intensity takes elements 2, 3 and 4 as its first three components and element 1 as
            // its fourth; this is set for every type before the switch.
            lightProp.LightIntensity = new Float4((float)vLightProp[2], (float)vLightProp[3], (float)vLightProp[4],
                                                  (float)vLightProp[1]);
            // A light counts as active only when element 17 is exactly zero.
            lightProp.isActive = vLightProp[17] == 0;

            switch (lightType)
            {
                // Type 1 yields null, as do type 5 and any unknown code, so Build skips those
                // lights.
                case 1:
                {
                    return null;
                }
                case 2:
                {
                    lightProp.LightName = "Spot";
                    lightProp.LightType = LightData.LightType.Spot;
                    // Spot lights read their position from elements 5 to 7, their focal point from
                    // elements 8 to 10 and their maximum angle from element 11.
                    lightProp.LightPosition = new Float3((float)vLightProp[5], (float)vLightProp[6], (float)vLightProp[7]);
                    lightProp.LightFocalPoint = new Float3((float)vLightProp[8], (float)vLightProp[9], (float)vLightProp[10]);
                    lightProp.SpotAngleMax = (float)vLightProp[11];
                    return lightProp;
                }
                case 3:
                {
                    lightProp.LightName = "Point";
                    lightProp.LightType = LightData.LightType.Point;
                    lightProp.LightPosition = new Float3((float)vLightProp[5], (float)vLightProp[6], (float)vLightProp[7]);
                    // Point lights use only elements 5 to 7; the focal point is fixed at the
                    // origin.
                    lightProp.LightFocalPoint = new Float3(0.0f, 0.0f, 0.0f);
                    return lightProp;
                }
                case 4:
                {
                    lightProp.LightName = "Directional";
                    lightProp.LightType = LightData.LightType.Directional;
                    // The light is placed 10 units out along its normalized direction and aimed at
                    // the origin: elements (0, 0, 2) give direction (0, 0, 1) and position (0, 0,
                    // 10).
                    var scale = 10.0f;
                    // Built as the base Float3 type so Normalize can be called, then converted to
                    // the Float3 type that LightProps holds.
                    var direction = new Daldarix.Common.Base.Types.Float3((float)vLightProp[5], (float)vLightProp[6], (float)vLightProp[7]);
                    direction = direction.Normalize();
                    lightProp.LightDirection = ExchangeBasicTypesConverter.Convert(direction);
                    var lightPosition = lightProp.LightDirection * scale;
                    lightProp.LightPosition = lightPosition;
                    lightProp.LightFocalPoint = new Float3(0.0f, 0.0f, 0.0f);
                    return lightProp;
                }
                case 5:
                default:
                {
                    return null;
                }
            }
        }
    }
}
