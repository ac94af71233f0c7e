/*
 * Turns the lights of a SolidWorks model into light data models. Build reads each light's raw
 * property array and render-enabled flag and passes them to GetLightProps, which decodes the light
 * kind and fills a LightProps for spot, point and directional lights or returns null for the rest.
 * Kept lights go through LightUtils into exchange light data and then through the injected
 * LightBuilder. Skipped lights leave no entry, so the list can be shorter than the light count or
 * empty.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Import.Utility;
using DataModels =  Daldarix.Common.DataModel.DataModels;
using Float3 =  Daldarix.Exchange.Common.Types.Float3;
using LightData = Daldarix.Exchange.Scene.Types.LightData;
using Daldarix.Exchange.SolidWorksUtils;
using Daldarix.Exchange.Common.Types;
using System;
using System.Collections.Generic;

namespace SolidWorks.Visualize.Implementation
{

    public class BuildLight
    {
        /// <summary>
        /// Makes the final data model from the exchange light data of each kept light.
        /// </summary>
        private readonly LightBuilder _swLightBuilder;

        public BuildLight(LightBuilder swLightBuilder)
        {
            _swLightBuilder = swLightBuilder;
        }

        public List<ILightDataModel> Build(SolidWorks.Interop.sldworks.ModelDoc2 swModel)
        {

            List<DataModels.ILightDataModel> lightList = new List<ILightDataModel>();

            int lightCount = swModel.GetLightSourceCount();

            for (int lightIndex = 0; lightIndex < lightCount; lightIndex++)
            {
                double[] vLightProp = (double[])swModel.get_LightSourcePropertyValues(lightIndex);

                bool isActive = swModel.Extension.GetLightEnabledInRender(lightIndex);

                var lightProps = GetLightProps(vLightProp, isActive);

                if (lightProps != null)
                {
                    var exLightData = LightUtils.CreateLightDataFromProps(lightProps);
                    lightList.Add(_swLightBuilder.BuildLight(exLightData));
                }

            }

            return lightList;
        }

        private LightProps GetLightProps(double[] vLightProp, bool isActive)
        {
            // Element 0 holds the kind as raw bits: the double's 8 bytes are reinterpreted as an
            // unsigned integer, because casting the double would not recover it.
            ulong lightKind = BitConverter.ToUInt64(BitConverter.GetBytes(vLightProp[0]), 0);
            var lightProps = new LightProps();
            // Indices 2 to 4 are read before the kind is checked, so even a skipped light needs at
            // least five elements.
            lightProps.LightIntensity = new Float4((float)vLightProp[2], (float)vLightProp[3], (float)vLightProp[4], 1.0f);
            // The enabled flag passed in decides whether the built light is active.
            lightProps.isActive = isActive;


            // The subtraction is unsigned, so a kind of 0 wraps to ulong.MaxValue and is rejected
            // here along with anything above 5.
            if ((lightKind - 1) >  4 )
                return null;

            switch (lightKind - 1)
            {
                case 0: return null;

                case 1: //SpotLight
                    lightProps.LightName = "Spot";
                    lightProps.LightType = LightData.LightType.SpotLight;
                    // Position comes from indices 5 to 7, focal point from 8 to 10 and the cone
                    // angle from 11, so this case needs twelve elements.
                    lightProps.LightPosition = new Float3((float)vLightProp[5], (float)vLightProp[6], (float)vLightProp[7]);
                    lightProps.LightFocalPoint = new Float3((float)vLightProp[8], (float)vLightProp[9], (float)vLightProp[10]);
                    lightProps.SpotAngleMax = (float)vLightProp[11];
                    return lightProps;
                case 2: // Point Light

                    lightProps.LightName = "Point";
                    lightProps.LightType = LightData.LightType.PointLight;
                    lightProps.LightPosition = new Float3((float)vLightProp[5], (float)vLightProp[6], (float)vLightProp[7]);
                    lightProps.LightFocalPoint = new Float3(0.0f, 0.0f, 0.0f);
                    return lightProps;

                case 3: //Directional Light

                    lightProps.LightName = "Directional";
                    lightProps.LightType = LightData.LightType.DirectionLight;

                    // Position and focal distance isn't necessarily supplied,
                    // but the light can be a function of direction, position and
                    // focal distance.   Make a position and focal distance up.
                    float distance = 10.0f;
                    Daldarix.Common.Base.Types.Float3 direction = new Daldarix.Common.Base.Types.Float3((float)vLightProp[5], (float)vLightProp[6], (float)vLightProp[7]);
                    direction = direction.Normalize();
                    lightProps.LightDirection = ExchangeBasicTypesConverter.Convert(direction);
                    // Normalizing first puts the position the given distance from the origin along
                    // the direction: a raw (0, 0, 2) becomes (0, 0, 1) and the position (0, 0,
                    // 10).
                    Float3 position = lightProps.LightDirection * distance;
                    lightProps.LightPosition = position;
                    lightProps.LightFocalPoint = new Float3(0.0f, 0.0f, 0.0f);

                    return lightProps;

                case 4: //DayLight, AmbientLight
                    return null;
            }

            return null;
        }
    }
}
