/*
 * Records the animated parts of imported property values in channel-keyed tables and returns each
 * property's static default value. Every public method follows one pattern. If the animatable
 * value carries animation data, it adds one or more entries to a dictionary on the shared
 * AnimatablePropertyDictionaries object. It then returns the default value, converted to the
 * engine type. Compound values are split into separate float channels named prefix, hyphen and
 * component, and colour methods choose their channel names and conversion from ColorMode.
 * Registration and the returned default are independent: a value without animation data still
 * yields its default.
 */
using System;

using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Common.Types.Animatable;

using Float3 = Daldarix.Common.Base.Types.Float3;

using Daldarix.Common.Import.Utility;

namespace Daldarix.Common.Import.PropertyRegistrars
{
    public static class AnimatableValueRegistrar
    {
        #region RegisterAnimationDataForFloat

        /// <summary>
        /// Adds the animatable under channelId only when it has animation data, and returns
        /// DefaultValue in every case. A caller can therefore assign the result directly to its
        /// model, whether or not the value is animated.
        /// </summary>
        public static float RegisterAnimationDataForFloat(AnimatablePropertyDictionaries animatablePropertyDictionaries, AnimatableFloat animatableFloat, string channelId)
        {
            if (animatableFloat.ContainsAnimationData)
            {
                animatablePropertyDictionaries.ChannelIdToFloat.Add(channelId, animatableFloat);
            }

            return animatableFloat.DefaultValue;
        }
        #endregion

        #region RegisterAnimationDataForBool

        /// <summary>
        /// Follows the float pattern, but stores into ChannelIdToBool.
        /// </summary>
        public static bool RegisterAnimationDataForBool(AnimatablePropertyDictionaries animatablePropertyDictionaries, AnimatableBool animatableBool, string channelId)
        {
            if (animatableBool.ContainsAnimationData)
            {
                animatablePropertyDictionaries.ChannelIdToBool.Add(channelId, animatableBool);
            }

            return animatableBool.DefaultValue;
        }
        #endregion

        #region RegisterAnimationDataForInteger

        /// <summary>
        /// Follows the float pattern, but stores into ChannelIdToInteger.
        /// </summary>
        public static int RegisterAnimationDataForInteger(AnimatablePropertyDictionaries animatablePropertyDictionaries, AnimatableInteger animatableInteger, string channelId)
        {
            if (animatableInteger.ContainsAnimationData)
            {
                animatablePropertyDictionaries.ChannelIdToInteger.Add(channelId, animatableInteger);
            }

            return animatableInteger.DefaultValue;
        }
        #endregion

        #region RegisterAnimationDataForFloat3

        /// <summary>
        /// An animated Float3 becomes three float channels, one per component, keyed by prefix plus
        /// suffix. For example, the prefix "Pos" gives "Pos-X", "Pos-Y" and "Pos-Z". The components
        /// X, Y and Z go into the same float table as plain floats do.
        /// </summary>
        public static Float3 RegisterAnimationDataForFloat3(AnimatablePropertyDictionaries animatablePropertyDictionaries,
            AnimatableFloat3 animatableFloat3, string channelIdPrefix)
        {
            if (animatableFloat3.ContainsAnimationData)
            {
                animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "X"), animatableFloat3.X);
                animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Y"), animatableFloat3.Y);
                animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Z"), animatableFloat3.Z);
            }

            // The returned vector is built from DefaultValue, so it reflects the static value, not
            // the registered channels.
            return new Daldarix.Common.Base.Types.Float3(animatableFloat3.DefaultValue.X,
                animatableFloat3.DefaultValue.Y,
                animatableFloat3.DefaultValue.Z);
        }
        #endregion

        #region RegisterAnimationDataForColor3

        /// <summary>
        /// Channel names follow ColorMode. HSVA data registers Hue, Saturation and Value, and
        /// anything else registers Red, Green and Blue. In both cases only X, Y and Z are
        /// registered, because a three-component colour has no alpha channel.
        /// </summary>
        public static Color3 RegisterAnimationDataForColor3(AnimatablePropertyDictionaries animatablePropertyDictionaries,
            AnimatableFloat4 animatableFloat4, string channelIdPrefix)
        {
            if (animatableFloat4.ContainsAnimationData)
            {
                if (animatableFloat4.ColorMode == AnimatableFloat4.ColorModes.Hsva)
                {
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Hue"), animatableFloat4.X);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Saturation"), animatableFloat4.Y);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Value"), animatableFloat4.Z);
                }
                else
                {
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Red"), animatableFloat4.X);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Green"), animatableFloat4.Y);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Blue"), animatableFloat4.Z);
                }
            }

            return ConvertToColor3(animatableFloat4);
        }

        /// <summary>
        /// Registers the same three channels as RegisterAnimationDataForColor3 and differs only in
        /// the returned type.
        /// </summary>
        public static Color3F RegisterAnimationDataForColor3F(AnimatablePropertyDictionaries animatablePropertyDictionaries,
            AnimatableFloat4 animatableFloat4, string channelIdPrefix)
        {
            if (animatableFloat4.ContainsAnimationData)
            {
                if (animatableFloat4.ColorMode == AnimatableFloat4.ColorModes.Hsva)
                {
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Hue"), animatableFloat4.X);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Saturation"), animatableFloat4.Y);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Value"), animatableFloat4.Z);
                }
                else
                {
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Red"), animatableFloat4.X);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Green"), animatableFloat4.Y);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Blue"), animatableFloat4.Z);
                }
            }

            return ConvertToColor3F(animatableFloat4);
        }

        /// <summary>
        /// Unlike the three-component variants, this one also registers W as an Alpha channel in
        /// both modes, so an animated value yields four float channels.
        /// </summary>
        public static Color4F RegisterAnimationDataForColor4F(AnimatablePropertyDictionaries animatablePropertyDictionaries,
            AnimatableFloat4 animatableFloat4, string channelIdPrefix)
        {
            if (animatableFloat4.ContainsAnimationData)
            {
                if (animatableFloat4.ColorMode == AnimatableFloat4.ColorModes.Hsva)
                {
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Hue"), animatableFloat4.X);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Saturation"), animatableFloat4.Y);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Value"), animatableFloat4.Z);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Alpha"), animatableFloat4.W);
                }
                else
                {
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Red"), animatableFloat4.X);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Green"), animatableFloat4.Y);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Blue"), animatableFloat4.Z);
                    animatablePropertyDictionaries.ChannelIdToFloat.Add(string.Format("{0}-{1}", channelIdPrefix, "Alpha"), animatableFloat4.W);
                }
            }

            return ConvertToColor4F(animatableFloat4);
        }
        #endregion

        #region RegisterAnimationForDateTime

        /// <summary>
        /// The channel ids are fixed strings rather than being derived from a parameter. Two
        /// entries are added: the year, and the part of the time below a year.
        /// </summary>
        public static DateTime RegisterAnimationForDateTime(AnimatablePropertyDictionaries animatablePropertyDictionaries, AnimatableDateTime dateTime)
        {
            if (dateTime.HasAnimationData())
            {
                // Year and TimeSubYear go into the float table, so both are stored as float
                // channels.
                animatablePropertyDictionaries.ChannelIdToFloat.Add("TimeYear", dateTime.Year);
                animatablePropertyDictionaries.ChannelIdToFloat.Add("TimeSubYear", dateTime.TimeSubYear);
            }
            return dateTime.GetDefaultDateTime();
        }
        #endregion

        #region Internal/PrivateHelpers

        /// <summary>
        /// In HSVA mode the default X, Y, Z and W are read as hue, saturation, value and alpha,
        /// then converted through ColorHSVA. In RGB mode X, Y and Z are copied directly and W is
        /// dropped.
        /// </summary>
        private static Color3 ConvertToColor3(AnimatableFloat4 animatableFloat4)
        {
            if (animatableFloat4.ColorMode == AnimatableFloat4.ColorModes.Hsva)
            {
                return ConvertToColorHsva(animatableFloat4).ToColor3();
            }
            else
            {
                return new Color3(animatableFloat4.DefaultValue.X,
                    animatableFloat4.DefaultValue.Y,
                    animatableFloat4.DefaultValue.Z);
            }
        }

        private static Color3F ConvertToColor3F(AnimatableFloat4 animatableFloat4)
        {
            if (animatableFloat4.ColorMode == AnimatableFloat4.ColorModes.Hsva)
            {
                return ConvertToColorHsva(animatableFloat4).ToColor3F();
            }
            else
            {
                return new Color3F(animatableFloat4.DefaultValue.X,
                    animatableFloat4.DefaultValue.Y,
                    animatableFloat4.DefaultValue.Z);
            }
        }

        /// <summary>
        /// In the RGB branch W is carried over as the fourth component. In the HSVA branch the
        /// conversion goes through ColorHSVA.ToColor4F.
        /// </summary>
        private static Color4F ConvertToColor4F(AnimatableFloat4 animatableFloat4)
        {
            if (animatableFloat4.ColorMode == AnimatableFloat4.ColorModes.Hsva)
            {
                return ConvertToColorHsva(animatableFloat4).ToColor4F();
            }
            else
            {
                return new Color4F(animatableFloat4.DefaultValue.X,
                    animatableFloat4.DefaultValue.Y,
                    animatableFloat4.DefaultValue.Z,
                    animatableFloat4.DefaultValue.W);
            }
        }

        /// <summary>
        /// Maps X, Y, Z and W in order onto the ColorHSVA constructor. The channel names registered
        /// for HSVA data follow the same order.
        /// </summary>
        private static ColorHSVA ConvertToColorHsva(AnimatableFloat4 animatableFloat4)
        {
            return new ColorHSVA(animatableFloat4.DefaultValue.X,
                animatableFloat4.DefaultValue.Y,
                animatableFloat4.DefaultValue.Z,
                animatableFloat4.DefaultValue.W);
        }
        #endregion
    }
}
