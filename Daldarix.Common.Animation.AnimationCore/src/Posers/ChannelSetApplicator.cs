/*
 * Moves animatable property values between scene data models and keyframe channel sets, using
 * string channel names as keys. ApplyDataModelToChannelSet writes a model's current values into a
 * channel set. ApplyChannelSetToDataModel reads them back, passing each current value as the
 * read's default, and routes every write through an IChanger. Both methods test the model against
 * the same series of interfaces in the same order, so a model that implements several gets every
 * matching block, and names such as Visible, Opacity or Rotation are shared between blocks.
 * ApplyDataModelToDataModel chains the two through a new channel set, GetChannelSetPositionData
 * reads only the two matrices, and IsParameterAnimated lists the property names the apply method
 * can change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.ChannelSetExtensions;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    /// <summary>
    /// Transfers animatable properties between data models and animation keyframe channel sets
    /// </summary>
    public static class ChannelSetApplicator
    {
        /// <summary>
        /// Extraction of a data model's state into an animation keyframe channel set
        /// </summary>
        /// <param name="baseDataModel">an animatable data model as source</param>
        /// <param name="channelSet">a susceptible channel set description</param>
        /// <param name="position">a spatial location</param>
        /// <param name="target">a keyframe matrix focus</param>
        public static bool GetChannelSetPositionData(IBaseDataModel baseDataModel, IAnimationKeyframeChannelData channelSet, out Matrix34 position, out Matrix34 target)
        {
            // Both outputs start as identity so they hold a defined value on every return path,
            // including a false return and a model that implements neither interface.
            position = Matrix34.Identity;
            target = Matrix34.Identity;

            // Position is checked before Target; if Position passes and Target is missing, the
            // method returns false with position already read from the channel set while target
            // stays identity.
            if (baseDataModel is IPositionableDataModel)
            {
                // A positionable model whose channel set has no Position matrix fails the whole
                // call, whatever the Target check would give.
                if (!channelSet.HasMatrixData("Position"))
                {
                    return false;
                }
                // The model's current Position is passed as the default argument of the read.
                position = channelSet.GetMatrix34("Position", ((IPositionableDataModel)baseDataModel).Position);
            }

            // Target data is required only when the model is aimable; a positionable-only model
            // passes with target left as identity.
            if (baseDataModel is IAimableDataModel)
            {
                if (!channelSet.HasMatrixData("Target"))
                {
                    return false;
                }
                target = channelSet.GetMatrix34("Target", ((IAimableDataModel)baseDataModel).Target);
            }

            // True means every matrix the model's interfaces call for is present; a model that is
            // neither positionable nor aimable also gets true, with both matrices identity.
            return true;
        }

        /// <summary>
        /// Changes the data model from the specified channel set.
        /// </summary>
        /// <param name="baseDataModel">The base data model.</param>
        /// <param name="channelSet">The channel set.</param>
        public static void ApplyChannelSetToDataModel(IBaseDataModel baseDataModel, IChanger changer, IAnimationKeyframeChannelData channelSet)
        {
            // Model instances animate their Active flag through the channel named Visible, so
            // property name and channel name differ here; IsParameterAnimated answers for the
            // property name Active.
            if (baseDataModel is IModelInstanceDataModel)
            {
                // Each ChangePropertyIfNotEqual call gets the current value and the channel value;
                // because the current value is also the read's default, a read that returns that
                // default hands the changer equal old and new values.
                changer.ChangePropertyIfNotEqual(baseDataModel, "Active", ((IModelInstanceDataModel)baseDataModel).Active, channelSet.GetBoolean("Visible", ((IModelInstanceDataModel)baseDataModel).Active));

                // Opacity here is read through GetChannelValue, while the pattern instance and
                // decal blocks read their Opacity channel with GetFloat; the writer stores all
                // three with SetFloat.
                float opacity = channelSet.GetChannelValue("Opacity", ((IModelInstanceDataModel)baseDataModel).Opacity);
                changer.ChangePropertyIfNotEqual(baseDataModel, "Opacity", ((IModelInstanceDataModel)baseDataModel).Opacity, opacity);
            }

            // Pattern instances use the same Visible and Opacity channels as model instances, plus
            // the Disabled channel, which maps onto ShowInEnvironmentPassesOnly.
            IPatternInstanceDm pid = baseDataModel as IPatternInstanceDm;
            if (pid != null)
            {
                changer.ChangePropertyIfNotEqual(pid, "Active", pid.Active, channelSet.GetBoolean("Visible", pid.Active));
                changer.ChangePropertyIfNotEqual(pid, "Opacity", pid.Opacity, channelSet.GetFloat("Opacity", pid.Opacity));
                changer.ChangePropertyIfNotEqual(pid, "ShowInEnvironmentPassesOnly", pid.ShowInEnvironmentPassesOnly, channelSet.GetBoolean("Disabled", pid.ShowInEnvironmentPassesOnly));

                // The formation type is not one channel but four booleans, one per type, matching
                // what ApplyDataModelToChannelSet writes.
                APatternData patData = null;

                // The four tests run in sequence without else, so a later true replaces an earlier
                // choice: if Circle and Grid both read true, Grid's data object is kept. Each read
                // uses true as its default.
                if (channelSet.GetBoolean("Pattern-FormationType-Circle", true))
                {
                    patData = new CirclePatternData();
                }

                if (channelSet.GetBoolean("Pattern-FormationType-Vee", true))
                {
                    patData = new VeePatternData();
                }

                if (channelSet.GetBoolean("Pattern-FormationType-Grid", true))
                {
                    patData = new GridPatternData();
                }

                if (channelSet.GetBoolean("Pattern-FormationType-Scatter", true))
                {
                    patData = new ScatterPatternData();
                }

                // patData stays null only when all four formation reads return false, and then
                // PatternData is left untouched.
                if (patData != null)
                {
                    // The freshly constructed pattern object supplies its own defaults; each
                    // writable float, bool or Matrix34 property is then overwritten from the
                    // channel named Pattern- plus the property name, so a float property named
                    // Spacing would read Pattern-Spacing. Properties of other types keep the
                    // constructor's value.
                    foreach (PropertyInfo childPropertyInfo in patData.GetType().GetProperties())
                    {
                        if (childPropertyInfo.CanWrite)
                        {
                            if (childPropertyInfo.PropertyType == typeof(float))
                            {
                                childPropertyInfo.SetValue(patData, channelSet.GetFloat("Pattern-" + childPropertyInfo.Name,
                                                            (float) childPropertyInfo.GetValue(patData, null)), null);
                            }
                            else if (childPropertyInfo.PropertyType == typeof(bool))
                            {
                                childPropertyInfo.SetValue(patData, channelSet.GetBoolean("Pattern-" + childPropertyInfo.Name,
                                                            (bool) childPropertyInfo.GetValue(patData, null)), null);
                            }
                            else if (childPropertyInfo.PropertyType == typeof(Matrix34))
                            {
                                childPropertyInfo.SetValue(patData, channelSet.GetMatrix34("Pattern-" + childPropertyInfo.Name, (Matrix34)childPropertyInfo.GetValue(patData, null)), null);
                            }
                        }
                    }
                    // ChangeProperty is called without an equality check, so a new PatternData
                    // object is written on every apply in which a formation type was chosen.
                    changer.ChangeProperty(pid, "PatternData", patData);
                }
            }

            // Cut planes, like model instances, keep their Active flag in the Visible channel.
            if (baseDataModel is ICutPlaneDataModel)
            {
                changer.ChangePropertyIfNotEqual(baseDataModel, "Active", ((ICutPlaneDataModel)baseDataModel).Active, channelSet.GetBoolean("Visible", ((ICutPlaneDataModel)baseDataModel).Active));
            }

            if (baseDataModel is IPartInstanceDataModel)
            {
                IPartInstanceDataModel partInstance = (IPartInstanceDataModel)baseDataModel;
                // The default for Visible is VisibleResolved, but the comparison and the write use
                // Visible; whenever the read returns that default and it differs from Visible, the
                // changer receives unequal old and new values.
                bool visible = channelSet.GetBoolean("Visible", partInstance.VisibleResolved);
                changer.ChangePropertyIfNotEqual(partInstance, "Visible", partInstance.Visible, visible);

                float opacity = channelSet.GetChannelValue("Opacity", partInstance.Opacity);
                changer.ChangePropertyIfNotEqual(partInstance, "Opacity", partInstance.Opacity, opacity);

                // The shadow-catcher flag and its three float settings each have their own channel
                // named after the property.
                bool isShadowCatcher = channelSet.GetBoolean("IsShadowCatcher", partInstance.IsShadowCatcher);
                changer.ChangePropertyIfNotEqual(partInstance, "IsShadowCatcher", partInstance.IsShadowCatcher, isShadowCatcher);

                float shadowCatcherIntensity = channelSet.GetChannelValue("ShadowCatcherIntensity", partInstance.ShadowCatcherIntensity);
                changer.ChangePropertyIfNotEqual(partInstance, "ShadowCatcherIntensity", partInstance.ShadowCatcherIntensity, shadowCatcherIntensity);

                float shadowCatcherReflection = channelSet.GetChannelValue("ShadowCatcherReflection", partInstance.ShadowCatcherReflection);
                changer.ChangePropertyIfNotEqual(partInstance, "ShadowCatcherReflection", partInstance.ShadowCatcherReflection, shadowCatcherReflection);

                float shadowCatcherRoughness = channelSet.GetChannelValue("ShadowCatcherRoughness", partInstance.ShadowCatcherRoughness);
                changer.ChangePropertyIfNotEqual(partInstance, "ShadowCatcherRoughness", partInstance.ShadowCatcherRoughness, shadowCatcherRoughness);
            }

            // Target is applied before Position here, the reverse of the order in which
            // GetChannelSetPositionData checks them; each is its own change request.
            if (baseDataModel is IAimableDataModel)
            {
                IAimableDataModel baseObject = (IAimableDataModel)baseDataModel;
                Matrix34 value = channelSet.GetMatrix34("Target", baseObject.Target);
                changer.ChangePropertyIfNotEqual(baseDataModel, "Target", baseObject.Target, value);
            }

            // A model that is both aimable and positionable receives two separate matrix changes,
            // each compared against its own current matrix.
            if (baseDataModel is IPositionableDataModel)
            {
                IPositionableDataModel baseObject = (IPositionableDataModel)baseDataModel;
                Matrix34 value = channelSet.GetMatrix34("Position", baseObject.Position);
                changer.ChangePropertyIfNotEqual(baseDataModel, "Position", baseObject.Position, value);
            }

            // Simple camera floats and flags map one to one onto channels of the same name;
            // orientation, post-processing, shading style and preset need conversion.
            if (baseDataModel is ICameraDataModel)
            {
                ICameraDataModel camera = (ICameraDataModel)baseDataModel;
                changer.ChangePropertyIfNotEqual(baseDataModel, "PerspectiveVFieldOfView", camera.PerspectiveVFieldOfView, channelSet.GetFloat("PerspectiveVFieldOfView", camera.PerspectiveVFieldOfView));
                changer.ChangePropertyIfNotEqual(baseDataModel, "OrthoHeight", camera.OrthoHeight, channelSet.GetFloat("OrthoHeight", camera.OrthoHeight));
                changer.ChangePropertyIfNotEqual(baseDataModel, "DepthOfFieldDistance", camera.DepthOfFieldDistance, channelSet.GetFloat("DepthOfFieldDistance", camera.DepthOfFieldDistance));
                changer.ChangePropertyIfNotEqual(baseDataModel, "ApertureRadius", camera.ApertureRadius, channelSet.GetFloat("ApertureRadius", camera.ApertureRadius));

                // The channel set stores this orientation as a Matrix34, so the current Matrix33
                // is widened for the default and the read result narrowed back with ToMatrix33
                // before comparing.
                Matrix33 sphericalCameraOrientation = channelSet.GetMatrix34("SphericalCameraOrientation", camera.SphericalCameraOrientation.ToMatrix34()).ToMatrix33();
                changer.ChangePropertyIfNotEqual(baseDataModel, "SphericalCameraOrientation", camera.SphericalCameraOrientation, sphericalCameraOrientation);

                changer.ChangePropertyIfNotEqual(baseDataModel, "EnableMotionBlur", camera.EnableMotionBlur, channelSet.GetBoolean("EnableMotionBlur", camera.EnableMotionBlur));
                changer.ChangePropertyIfNotEqual(baseDataModel, "MotionBlurShutterTime", camera.MotionBlurShutterTime, channelSet.GetFloat("MotionBlurShutterTime", camera.MotionBlurShutterTime));

                // A camera without post-processing data takes its defaults from a new
                // CameraPostprocessingData, so the object compared below is never null.
                CameraPostprocessingData postSubtotal = camera.PostProcessingData ?? new CameraPostprocessingData();
                // All post-processing fields are gathered into one new object and written as a
                // single PostProcessingData change; the overall switch uses channel PostEnabled
                // and the bloom switch uses EnableBloom for property EnableBloomFilter.
                CameraPostprocessingData postTotal = new CameraPostprocessingData
                {
                    Enabled = channelSet.GetBoolean("PostEnabled", postSubtotal.Enabled),
                    WhitePoint = channelSet.GetColor3F("WhitePoint", postSubtotal.WhitePoint),
                    Vignette = channelSet.GetFloat("Vignette", postSubtotal.Vignette),
                    CrushBlacks = channelSet.GetFloat("CrushBlacks", postSubtotal.CrushBlacks),
                    BurnHighlights = channelSet.GetFloat("BurnHighlights", postSubtotal.BurnHighlights),
                    Saturation = channelSet.GetFloat("Saturation", postSubtotal.Saturation),
                    Cm2Factor = channelSet.GetFloat("Cm2Factor", postSubtotal.Cm2Factor),
                    FilmIso = channelSet.GetFloat("FilmIso", postSubtotal.FilmIso),
                    CameraShutter = channelSet.GetFloat("CameraShutter", postSubtotal.CameraShutter),
                    FNumber = channelSet.GetFloat("FNumber", postSubtotal.FNumber),
                    EnableBloomFilter = channelSet.GetBoolean("EnableBloom", postSubtotal.EnableBloomFilter),
                    BloomIntensity = channelSet.GetFloat("BloomIntensity", postSubtotal.BloomIntensity),
                    BloomRadius = channelSet.GetFloat("BloomRadius", postSubtotal.BloomRadius),
                    BloomThreshold = channelSet.GetFloat("BloomThreshold", postSubtotal.BloomThreshold)
                };

                // The whole object is written only when CameraPostprocessingData.Equals reports a
                // difference from the current data, or from the defaults when the camera had none.
                if (!postTotal.Equals(postSubtotal))
                {
                    changer.ChangeProperty(camera, "PostProcessingData", postTotal);
                }

                changer.ChangePropertyIfNotEqual(baseDataModel, "ToonEnabled", camera.ToonEnabled, channelSet.GetBoolean("ToonEnabled", camera.ToonEnabled));
                changer.ChangePropertyIfNotEqual(baseDataModel, "ToonEdgeColor", camera.ToonEdgeColor, channelSet.GetColor3F("ToonEdgeColor", camera.ToonEdgeColor));
                changer.ChangePropertyIfNotEqual(baseDataModel, "ToonDetailLevel", camera.ToonDetailLevel, channelSet.GetFloat("ToonDetailLevel", camera.ToonDetailLevel));
                changer.ChangePropertyIfNotEqual(baseDataModel, "ToonShadingColorOverrideChecked", camera.ToonShadingColorOverrideChecked, channelSet.GetBoolean("ToonShadingColorOverrideChecked", camera.ToonShadingColorOverrideChecked));
                changer.ChangePropertyIfNotEqual(baseDataModel, "ToonShadingOverrideColor", camera.ToonShadingOverrideColor, channelSet.GetColor3F("ToonShadingOverrideColor", camera.ToonShadingOverrideColor));

                // Shading style is stored as three booleans; the else-if chain lets the first true
                // one win in the order Normal, ToonShaded, PlainShaded, each read defaulting to
                // true, and ChangeProperty is called without comparing to the current style.
                if (channelSet.GetBoolean("ToonShadingNormal", true))
                    changer.ChangeProperty(camera, "ToonShadingStyle", ToonShadingStyles.Normal);
                else if (channelSet.GetBoolean("ToonShadingToonShaded", true))
                    changer.ChangeProperty(camera, "ToonShadingStyle", ToonShadingStyles.ToonShaded);
                else if (channelSet.GetBoolean("ToonShadingPlainShaded", true))
                    changer.ChangeProperty(camera, "ToonShadingStyle", ToonShadingStyles.PlainShaded);

                // GetBooleanBetweenTrueFalse is tried on all five preset channels, stopping at the
                // first true result because of short-circuit evaluation, and any true sets Custom.
                // Only when all five return false do the plain GetBoolean tests pick BlackEdges,
                // WhiteOnBlack, BlackOnWhite or AmbientOcclussion in that order; if those are all
                // false as well, ToonPreset is left unchanged.
                if (channelSet.GetBooleanBetweenTrueFalse("ToonPresetCustom", true) ||
                    channelSet.GetBooleanBetweenTrueFalse("ToonPresetBlackEdges", true) ||
                    channelSet.GetBooleanBetweenTrueFalse("ToonPresetWhiteOnBlack", true) ||
                    channelSet.GetBooleanBetweenTrueFalse("ToonPresetBlackOnWhite", true) ||
                    channelSet.GetBooleanBetweenTrueFalse("ToonPresetAmbientOcclussion", true))
                {
                    changer.ChangeProperty(camera, "ToonPreset", ToonPresets.Custom);
                }
                else if (channelSet.GetBoolean("ToonPresetBlackEdges", true))
                    changer.ChangeProperty(camera, "ToonPreset", ToonPresets.BlackEdges);
                else if (channelSet.GetBoolean("ToonPresetWhiteOnBlack", true))
                    changer.ChangeProperty(camera, "ToonPreset", ToonPresets.WhiteOnBlack);
                else if (channelSet.GetBoolean("ToonPresetBlackOnWhite", true))
                    changer.ChangeProperty(camera, "ToonPreset", ToonPresets.BlackOnWhite);
                else if (channelSet.GetBoolean("ToonPresetAmbientOcclussion", true))
                    changer.ChangeProperty(camera, "ToonPreset", ToonPresets.AmbientOcclussion);
            }

            // Light properties map one to one onto channels of the same name; Color is read as
            // Color3, whereas camera colors use Color3F.
            if (baseDataModel is ILightDataModel)
            {
                ILightDataModel light = (ILightDataModel)baseDataModel;
                changer.ChangePropertyIfNotEqual(light, "Color", light.Color, channelSet.GetColor3("Color", light.Color));
                changer.ChangePropertyIfNotEqual(light, "ColorTemperature", light.ColorTemperature, channelSet.GetFloat("ColorTemperature", light.ColorTemperature));
                changer.ChangePropertyIfNotEqual(light, "DirectionalIntensity", light.DirectionalIntensity, channelSet.GetFloat("DirectionalIntensity", light.DirectionalIntensity));
                changer.ChangePropertyIfNotEqual(light, "PositionalIntensity", light.PositionalIntensity, channelSet.GetFloat("PositionalIntensity", light.PositionalIntensity));
                changer.ChangePropertyIfNotEqual(light, "AreaLightSize", light.AreaLightSize, channelSet.GetFloat("AreaLightSize", light.AreaLightSize));
                changer.ChangePropertyIfNotEqual(light, "AreaLightWidth", light.AreaLightWidth, channelSet.GetFloat("AreaLightWidth", light.AreaLightWidth));
                changer.ChangePropertyIfNotEqual(light, "AreaLightLength", light.AreaLightLength, channelSet.GetFloat("AreaLightLength", light.AreaLightLength));
                changer.ChangePropertyIfNotEqual(light, "AreaLightLengthCylinder", light.AreaLightLengthCylinder, channelSet.GetFloat("AreaLightLengthCylinder", light.AreaLightLengthCylinder));
                changer.ChangePropertyIfNotEqual(light, "AreaLightRadiusCylinder", light.AreaLightRadiusCylinder, channelSet.GetFloat("AreaLightRadiusCylinder", light.AreaLightRadiusCylinder));
                changer.ChangePropertyIfNotEqual(light, "SpotLightMinAngle", light.SpotLightMinAngle, channelSet.GetFloat("SpotLightMinAngle", light.SpotLightMinAngle));
                changer.ChangePropertyIfNotEqual(light, "SpotLightMaxAngle", light.SpotLightMaxAngle, channelSet.GetFloat("SpotLightMaxAngle", light.SpotLightMaxAngle));
                changer.ChangePropertyIfNotEqual(light, "Visible", light.Visible, channelSet.GetBoolean("Visible", light.Visible));
            }

            // Material animation edits a clone of the material plus every texture operation found
            // by reflection or in TextureOperationsList; material channels carry the Material-
            // prefix, texture channels the field name, a dash and the map name.
            IInventoryMaterialDataModel inventory = baseDataModel as IInventoryMaterialDataModel;
            if (inventory != null)
            {
                UserMaterial baseMaterial = inventory.Material;
                // A null material returns from the whole method, not just this block, so the
                // background and decal sections below are skipped for such a model.
                if (baseMaterial == null)
                    return;

                // The material is cloned so parameters can be edited and then compared against the
                // unchanged inventory.Material before one Material change is issued.
                UserMaterial materialClone = (UserMaterial)baseMaterial.Clone();
                // Generic materials are driven by their parameter list; any other material goes to
                // the reflection pass over its writable properties.
                IGenericUserMaterial genericMaterial = materialClone as IGenericUserMaterial;
                if (genericMaterial != null)
                {
                    // Each parameter's channel is Material- plus ParameterName, and the runtime
                    // type of its current value picks the reader; the type tests run in a fixed
                    // order and the first match wins.
                    foreach (MaterialParameterItem materialParameterItem in genericMaterial.MaterialParameterItemList)
                    {
                        if (materialParameterItem.ParameterValue is Color3F)
                        {
                            materialParameterItem.ParameterValue = channelSet.GetColor3F("Material-" + materialParameterItem.ParameterName,
                                                                     (Color3F)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is bool)
                        {
                            materialParameterItem.ParameterValue = channelSet.GetBoolean("Material-" + materialParameterItem.ParameterName,
                                                                                    (bool)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is float)
                        {
                            materialParameterItem.ParameterValue = channelSet.GetFloat("Material-" + materialParameterItem.ParameterName,
                                                                                    (float)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is int)
                        {
                            // Integer parameters travel as floats and come back through
                            // Convert.ToInt32, which rounds to nearest with ties to even: a
                            // channel value of 2.5 becomes 2, 3.5 becomes 4 and 2.6 becomes 3.
                            float value = channelSet.GetFloat("Material-" + materialParameterItem.ParameterName,
                                                                                    Convert.ToSingle(materialParameterItem.ParameterValue));
                            materialParameterItem.ParameterValue = Convert.ToInt32(value);
                        }
                        else if (materialParameterItem.ParameterValue is double)
                        {
                            // Double parameters also travel as floats; the float result is widened
                            // back to double, so precision beyond float is lost, for example 0.1
                            // comes back as about 0.10000000149.
                            float value = channelSet.GetFloat("Material-" + materialParameterItem.ParameterName,
                                                                                    Convert.ToSingle(materialParameterItem.ParameterValue));
                            materialParameterItem.ParameterValue = Convert.ToDouble(value);
                        }
                        else if (materialParameterItem.ParameterValue is Float2)
                        {
                            materialParameterItem.ParameterValue = channelSet.GetFloat2("Material-" + materialParameterItem.ParameterName,
                                                                                    (Float2)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is Float3)
                        {
                            materialParameterItem.ParameterValue = channelSet.GetFloat3("Material-" + materialParameterItem.ParameterName,
                                                                                    (Float3)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is IParameterEnum)
                        {
                            // Enum-like parameters are stored as one boolean channel per entry,
                            // named Material-, the parameter name, a dash and the entry; the loop
                            // takes the first entry whose read returns true, each read defaulting
                            // to true, and sets StrRep to it. If none returns true, StrRep keeps
                            // its value.
                            IParameterEnum iParam = (IParameterEnum) materialParameterItem.ParameterValue;
                            foreach (string str in iParam.Entries)
                            {
                                if(channelSet.GetBoolean("Material-" + materialParameterItem.ParameterName + "-" + str, true))
                                {
                                    iParam.StrRep = str;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Parameter types outside this list are not animated; they keep their
                            // value and only produce a debug log entry naming the type.
                            ILog log = LogManager.GetLogger("GenericMaterial Parameter Anmation");
                            log.Debug("The parametertype is not supported in Animations: " + materialParameterItem.ParameterValue.GetType());
                        }
                    }
                }
                else
                {
                    // Every writable property of type float, Float3, bool, Color3, Color3F, Color4
                    // or Color4F is read from Material- plus the property name and set on the
                    // clone by reflection; properties of other types stay as cloned.
                    foreach (PropertyInfo childPropertyInfo in materialClone.GetType().GetProperties())
                    {
                        if (childPropertyInfo.CanWrite)
                        {
                            if (childPropertyInfo.PropertyType.Equals(typeof(float)))
                            {
                                float value = channelSet.GetFloat("Material-" + childPropertyInfo.Name,
                                                            (float) childPropertyInfo.GetValue(materialClone, null));
                                childPropertyInfo.SetValue(materialClone, value, null);
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Float3)))
                            {
                                Float3 value = channelSet.GetFloat3("Material-" + childPropertyInfo.Name,
                                                            (Float3) childPropertyInfo.GetValue(materialClone, null));
                                childPropertyInfo.SetValue(materialClone, value, null);
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(bool)))
                            {
                                bool value = channelSet.GetBoolean("Material-" + childPropertyInfo.Name,
                                                            (bool) childPropertyInfo.GetValue(materialClone, null));
                                childPropertyInfo.SetValue(materialClone, value, null);
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color3)))
                            {
                                Color3 value = channelSet.GetColor3("Material-" + childPropertyInfo.Name,
                                                            (Color3) childPropertyInfo.GetValue(materialClone, null));
                                childPropertyInfo.SetValue(materialClone, value, null);
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color3F)))
                            {
                                Color3F value = channelSet.GetColor3F("Material-" + childPropertyInfo.Name,
                                                            (Color3F) childPropertyInfo.GetValue(materialClone, null));
                                childPropertyInfo.SetValue(materialClone, value, null);
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color4)))
                            {
                                Color4 value = channelSet.GetColor4("Material-" + childPropertyInfo.Name,
                                                            (Color4) childPropertyInfo.GetValue(materialClone, null));
                                childPropertyInfo.SetValue(materialClone, value, null);
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color4F)))
                            {
                                Color4F value = channelSet.GetColor4F("Material-" + childPropertyInfo.Name,
                                                            (Color4F) childPropertyInfo.GetValue(materialClone, null));
                                childPropertyInfo.SetValue(materialClone, value, null);
                            }
                        }
                    }
                }

                // Material.Equals decides whether the edited clone is worth a change request; the
                // clone is written as a whole, not parameter by parameter.
                if (!inventory.Material.Equals(materialClone))
                {
                    changer.ChangeProperty((IBaseDataModel)inventory, "Material", materialClone);
                }

                // Collects every public property of the model whose declared type is exactly
                // TextureOperations and whose value is not null, named by the property name.
                // ApplyDataModelToChannelSet builds the same list, so names match on both sides.
                var textureOperations = new List<(string name, TextureOperations texOps)>(
                    inventory.GetType().GetProperties().Where(property => property.PropertyType == typeof(TextureOperations))
                        .Select(property =>
                        {
                            TextureOperations texOp = (TextureOperations)property.GetValue(inventory);
                            return (property.Name, texOp);
                        })
                        .Where(t => t.texOp != null)
                );
                // List entries are named by their ParameterName, so two entries sharing a
                // ParameterName, or one equal to a property name, read the same channels.
                textureOperations.AddRange(inventory.TextureOperationsList.Select(t => (t.ParameterName, t)));

                foreach ((string name, TextureOperations texOp) textureOperation in textureOperations)
                {
                    // Each operation is cloned and its twelve fields are read from channels named
                    // field, dash, map: for a property DiffuseTextureOperations the hue channel is
                    // Hue-DiffuseTextureOperations.
                    TextureOperations help = (TextureOperations)textureOperation.texOp.Clone();
                    string mapName = textureOperation.name;
                    help.Amplification = channelSet.GetFloat("Amplification-" + mapName, help.Amplification);
                    help.ColorGain = channelSet.GetFloat3("ColorGain-" + mapName, help.ColorGain);
                    help.Hue = channelSet.GetFloat("Hue-" + mapName, help.Hue);
                    help.Saturation = channelSet.GetFloat("Saturation-" + mapName, help.Saturation);
                    help.Value = channelSet.GetFloat("Value-" + mapName, help.Value);
                    help.ContrastFactor = channelSet.GetFloat("ContrastFactor-" + mapName, help.ContrastFactor);
                    help.EnableInversion = channelSet.GetBoolean("EnableInversion-" + mapName, help.EnableInversion);
                    help.ShiftS = channelSet.GetFloat("ShiftS-" + mapName, help.ShiftS);
                    help.ShiftT = channelSet.GetFloat("ShiftT-" + mapName, help.ShiftT);
                    help.TileS = channelSet.GetFloat("TileS-" + mapName, help.TileS);
                    help.TileT = channelSet.GetFloat("TileT-" + mapName, help.TileT);
                    help.Rotation = channelSet.GetFloat("Rotation-" + mapName, help.Rotation);

                    // The original operation is compared with == against the seven named
                    // properties in turn; the first one that matches and differs from the edited
                    // clone receives the change. Otherwise the chain ends in the list branch,
                    // which applies when TextureOperationsList contains the original.
                    if (textureOperation.texOp == inventory.AnisotropicTextureOperations && !inventory.AnisotropicTextureOperations.Equals(help))
                    {
                        changer.ChangeProperty((IBaseDataModel)inventory, "AnisotropicTextureOperations", help);
                    }
                    else if (textureOperation.texOp == inventory.BumpTextureOperations && !inventory.BumpTextureOperations.Equals(help))
                    {
                        changer.ChangeProperty((IBaseDataModel)inventory, "BumpTextureOperations", help);
                    }
                    else if (textureOperation.texOp == inventory.DiffuseTextureOperations && !inventory.DiffuseTextureOperations.Equals(help))
                    {
                        changer.ChangeProperty((IBaseDataModel)inventory, "DiffuseTextureOperations", help);
                    }
                    else if (textureOperation.texOp == inventory.MetallicTextureOperations && !inventory.MetallicTextureOperations.Equals(help))
                    {
                        changer.ChangeProperty((IBaseDataModel)inventory, "MetallicTextureOperations", help);
                    }
                    else if (textureOperation.texOp == inventory.RoughnessTextureOperations && !inventory.RoughnessTextureOperations.Equals(help))
                    {
                        changer.ChangeProperty((IBaseDataModel)inventory, "RoughnessTextureOperations", help);
                    }
                    else if (textureOperation.texOp == inventory.SpecularTextureOperations && !inventory.SpecularTextureOperations.Equals(help))
                    {
                        changer.ChangeProperty((IBaseDataModel)inventory, "SpecularTextureOperations", help);
                    }
                    else if (textureOperation.texOp == inventory.TransparencyTextureOperations && !inventory.TransparencyTextureOperations.Equals(help))
                    {
                        changer.ChangeProperty((IBaseDataModel)inventory, "TransparencyTextureOperations", help);
                    }
                    else if (inventory.TextureOperationsList.Contains(textureOperation.texOp))
                    {
                        // The list is copied, the matching entry replaced at the same index and
                        // the whole copy written as TextureOperationsList, so the other entries
                        // keep their order; each changed entry issues its own list change.
                        List<TextureOperations> textureOperationsToSave = inventory.TextureOperationsList.ToList();

                        int index = textureOperationsToSave.IndexOf(textureOperation.texOp);

                        // The index comes from IndexOf on the copy, which holds the same items as
                        // the model's list, so it can also index the model's list for the
                        // comparison.
                        if (!inventory.TextureOperationsList[index].Equals(help))
                        {
                            textureOperationsToSave.RemoveAt(index);
                            textureOperationsToSave.Insert(index, help);

                            changer.ChangeProperty((IBaseDataModel)inventory, "TextureOperationsList", textureOperationsToSave);
                        }
                    }
                }
            }

            // Background properties map onto channels of the same name, apart from BackgroundType,
            // which travels as a boolean.
            if (baseDataModel is IBackgroundDataModel)
            {
                IBackgroundDataModel background = (IBackgroundDataModel)baseDataModel;

                changer.ChangePropertyIfNotEqual(background, "EnableGroundShadow", background.EnableGroundShadow, channelSet.GetBoolean("EnableGroundShadow", background.EnableGroundShadow));
                changer.ChangePropertyIfNotEqual(background, "FadedGroundShadow", background.FadedGroundShadow, channelSet.GetBoolean("FadedGroundShadow", background.FadedGroundShadow));
                changer.ChangePropertyIfNotEqual(background, "Reflectivity", background.Reflectivity, channelSet.GetFloat("Reflectivity", background.Reflectivity));
                changer.ChangePropertyIfNotEqual(background, "GroundReflectionRoughness", background.GroundReflectionRoughness, channelSet.GetFloat("GroundReflectionRoughness", background.GroundReflectionRoughness));
                changer.ChangePropertyIfNotEqual(background, "Brightness", background.Brightness, channelSet.GetFloat("Brightness", background.Brightness));
                // Rotation shares its channel name with the decal block, so a model implementing
                // both interfaces would read one value for both.
                changer.ChangePropertyIfNotEqual(background, "Rotation", background.Rotation, channelSet.GetFloat("Rotation", background.Rotation));
                changer.ChangePropertyIfNotEqual(background, "GammaCorrection", background.GammaCorrection, channelSet.GetFloat("GammaCorrection", background.GammaCorrection));
                changer.ChangePropertyIfNotEqual(background, "ImageCenterHeight", background.ImageCenterHeight, channelSet.GetFloat("ImageCenterHeight", background.ImageCenterHeight));
                changer.ChangePropertyIfNotEqual(background, "Radius", background.Radius, channelSet.GetFloat("Radius", background.Radius));
                // BackgroundType is animated as a boolean: true means any type other than Sphere. It
                // is compared and written here as the int 1 or 0, not as the enum value.
                changer.ChangePropertyIfNotEqual(background, "BackgroundType", background.BackgroundType == BackgroundType.Sphere ? 0 : 1, channelSet.GetBoolean("BackgroundType", background.BackgroundType != BackgroundType.Sphere) ? 1 : 0);
                changer.ChangePropertyIfNotEqual(background, "FlipImageX", background.FlipImageX, channelSet.GetBoolean("FlipImageX", background.FlipImageX));
                changer.ChangePropertyIfNotEqual(background, "CausticSamplingEnabled", background.CausticSamplingEnabled, channelSet.GetBoolean("CausticSamplingEnabled", background.CausticSamplingEnabled));
                changer.ChangePropertyIfNotEqual(background, "ShadowIntensity", background.ShadowIntensity, channelSet.GetFloat("ShadowIntensity", background.ShadowIntensity));

                // Sky data is applied only when the background already has it; the writer, in
                // contrast, writes defaults from a new EnvironmentPhysicalSkyData when it is null.
                if (background.PhysicalSkyData != null)
                {
                    EnvironmentPhysicalSkyData skyDataOld = background.PhysicalSkyData;
                    // The clone takes the channel values while skyDataOld supplies the defaults,
                    // and the pair is compared so PhysicalSkyData is replaced only when a field
                    // changed.
                    EnvironmentPhysicalSkyData skyDataNew = skyDataOld.Clone() as EnvironmentPhysicalSkyData;

                    skyDataNew.Haze = channelSet.GetFloat("Haze", skyDataOld.Haze);
                    skyDataNew.RedBlueShift = channelSet.GetFloat("RedBlueShift", skyDataOld.RedBlueShift);
                    // The sky's Saturation uses the plain Saturation channel, the same name the
                    // camera post-processing block uses.
                    skyDataNew.Saturation = channelSet.GetFloat("Saturation", skyDataOld.Saturation);
                    skyDataNew.HorizonBlur = channelSet.GetFloat("HorizonBlur", skyDataOld.HorizonBlur);
                    skyDataNew.GroundColor = channelSet.GetColor3("GroundColor", skyDataOld.GroundColor);
                    skyDataNew.NightColor = channelSet.GetColor3("NightColor", skyDataOld.NightColor);
                    skyDataNew.SunIntensity = channelSet.GetFloat("SunIntensity", skyDataOld.SunIntensity);
                    skyDataNew.SunSize = channelSet.GetFloat("SunSize", skyDataOld.SunSize);
                    skyDataNew.SunGlow = channelSet.GetFloat("SunGlow", skyDataOld.SunGlow);
                    skyDataNew.Latitude = channelSet.GetFloat("Latitude", skyDataOld.Latitude);
                    skyDataNew.Longitude = channelSet.GetFloat("Longitude", skyDataOld.Longitude);
                    // Time has no channel name here; GetTime and SetTime reach it through their
                    // own accessors on the channel set.
                    skyDataNew.Time = channelSet.GetTime(skyDataOld.Time);

                    if(!skyDataOld.Equals(skyDataNew))
                    {
                        changer.ChangeProperty(background, "PhysicalSkyData", skyDataNew);
                    }
                }
            }

            // Decals animate opacity, their projection matrix and five texture-operation fields,
            // under the unprefixed channel names ShiftS, ShiftT, TileS, TileT and Rotation.
            if (baseDataModel is IDecalDataModel)
            {
                IDecalDataModel decal = (IDecalDataModel)baseDataModel;
                changer.ChangePropertyIfNotEqual(decal, "Opacity", decal.Opacity, channelSet.GetFloat("Opacity", decal.Opacity));
                Matrix34 value = channelSet.GetMatrix34("LocalSpaceProjection", decal.LocalSpaceProjection);
                changer.ChangePropertyIfNotEqual(decal, "LocalSpaceProjection", decal.LocalSpaceProjection, value);
                // The decal's TextureOperations is cloned and edited, then written as a whole only
                // when Equals reports a difference.
                TextureOperations newValue = decal.TextureOperations.Clone() as TextureOperations;
                newValue.ShiftS = channelSet.GetFloat("ShiftS", newValue.ShiftS);
                newValue.ShiftT = channelSet.GetFloat("ShiftT", newValue.ShiftT);
                newValue.TileS = channelSet.GetFloat("TileS", newValue.TileS);
                newValue.TileT = channelSet.GetFloat("TileT", newValue.TileT);
                newValue.Rotation = channelSet.GetFloat("Rotation", newValue.Rotation);
                if (!decal.TextureOperations.Equals(newValue))
                {
                    changer.ChangeProperty(decal, "TextureOperations", newValue);
                }
            }
        }

        /// <summary>
        /// Transfer of instance data model features into an animation keyframe chanel set
        /// </summary>
        /// <param name="baseDataModel">an object data model as source</param>
        /// <param name="channelSet">an animation vessel for keyframes</param>
        public static void ApplyDataModelToChannelSet(IBaseDataModel baseDataModel, IAnimationKeyframeChannelSet channelSet)
        {
            // Each block writes the channels its counterpart in ApplyChannelSetToDataModel reads;
            // blocks that share a name such as Visible or Opacity write to the same channel.
            if (baseDataModel is IModelInstanceDataModel)
            {
                channelSet.SetBoolean("Visible", (baseDataModel as IModelInstanceDataModel).Active);
                channelSet.SetFloat("Opacity", (baseDataModel as IModelInstanceDataModel).Opacity);
            }

            IPatternInstanceDm pid = baseDataModel as IPatternInstanceDm;
            if (pid != null)
            {
                channelSet.SetBoolean("Visible", pid.Active);
                channelSet.SetFloat("Opacity", pid.Opacity);
                channelSet.SetBoolean("Disabled", pid.ShowInEnvironmentPassesOnly);
                // The formation type is spread over four boolean channels; exactly one is true
                // when GetFormationType returns one of these four values, and none otherwise.
                channelSet.SetBoolean("Pattern-FormationType-Circle", (pid.GetFormationType() == FormationType.Circle));
                channelSet.SetBoolean("Pattern-FormationType-Vee", (pid.GetFormationType() == FormationType.Vee));
                channelSet.SetBoolean("Pattern-FormationType-Grid", (pid.GetFormationType() == FormationType.Grid));
                channelSet.SetBoolean("Pattern-FormationType-Scatter", (pid.GetFormationType() == FormationType.Scatter));
                channelSet.SetFloat3("Pattern-ModelCount", pid.ModelCount);
                // The pattern data is cloned before reflection, and each writable float, bool or
                // Matrix34 property is written to Pattern- plus its name, the keys the reader uses
                // on its freshly built pattern object.
                APatternData patData = (APatternData)pid.PatternData.Clone();
                foreach (PropertyInfo childPropertyInfo in patData.GetType().GetProperties())
                {
                    if (childPropertyInfo.CanWrite)
                    {
                        if (childPropertyInfo.PropertyType == typeof(float))
                        {
                            channelSet.SetFloat("Pattern-" + childPropertyInfo.Name,
                                                        (float)childPropertyInfo.GetValue(patData, null));
                        }
                        else if (childPropertyInfo.PropertyType == typeof(bool))
                        {
                            channelSet.SetBoolean("Pattern-" + childPropertyInfo.Name,
                                                        (bool)childPropertyInfo.GetValue(patData, null));
                        }
                        else if (childPropertyInfo.PropertyType == typeof(Matrix34))
                        {
                            channelSet.SetMatrix34("Pattern-" + childPropertyInfo.Name, (Matrix34)childPropertyInfo.GetValue(patData, null));
                        }
                    }
                }
            }

            // Cut planes write Active under the Visible channel name.
            if (baseDataModel is ICutPlaneDataModel)
            {
                channelSet.SetBoolean("Visible", (baseDataModel as ICutPlaneDataModel).Active);
            }

            if (baseDataModel is IPartInstanceDataModel)
            {
                // Here the stored Visible flag is written, whereas the reader uses VisibleResolved
                // as its default for the same channel.
                channelSet.SetBoolean("Visible", (baseDataModel as IPartInstanceDataModel).Visible);
                channelSet.SetFloat("Opacity", (baseDataModel as IPartInstanceDataModel).Opacity);
                channelSet.SetBoolean("IsShadowCatcher", (baseDataModel as IPartInstanceDataModel).IsShadowCatcher);
                channelSet.SetFloat("ShadowCatcherIntensity", (baseDataModel as IPartInstanceDataModel).ShadowCatcherIntensity);
                channelSet.SetFloat("ShadowCatcherReflection", (baseDataModel as IPartInstanceDataModel).ShadowCatcherReflection);
                channelSet.SetFloat("ShadowCatcherRoughness", (baseDataModel as IPartInstanceDataModel).ShadowCatcherRoughness);
            }

            // Position and Target are written as Matrix34 channels, which
            // GetChannelSetPositionData needs present for positionable and aimable models.
            if (baseDataModel is IPositionableDataModel)
            {
                channelSet.SetMatrix34("Position", ((IPositionableDataModel)baseDataModel).Position);
            }

            if (baseDataModel is IAimableDataModel)
            {
                channelSet.SetMatrix34("Target", ((IAimableDataModel)baseDataModel).Target);
            }

            if (baseDataModel is ICameraDataModel)
            {
                ICameraDataModel camera = (ICameraDataModel)baseDataModel;
                channelSet.SetFloat("PerspectiveVFieldOfView", camera.PerspectiveVFieldOfView);
                channelSet.SetFloat("DepthOfFieldDistance", camera.DepthOfFieldDistance);
                channelSet.SetFloat("OrthoHeight", camera.OrthoHeight);
                channelSet.SetFloat("ApertureRadius", camera.ApertureRadius);

                channelSet.SetBoolean("EnableMotionBlur", camera.EnableMotionBlur);
                channelSet.SetFloat("MotionBlurShutterTime", camera.MotionBlurShutterTime);

                // The Matrix33 orientation is widened to a Matrix34 for storage; the reader
                // narrows it back with ToMatrix33.
                channelSet.SetMatrix34("SphericalCameraOrientation", camera.SphericalCameraOrientation.ToMatrix34());

                // Without post-processing data, the values of a new CameraPostprocessingData are
                // written, the same defaults the reader compares against.
                CameraPostprocessingData post = camera.PostProcessingData ?? new CameraPostprocessingData();

                channelSet.SetBoolean("PostEnabled", post.Enabled);
                channelSet.SetColor3F("WhitePoint", post.WhitePoint);
                channelSet.SetFloat("Vignette", post.Vignette);
                channelSet.SetFloat("CrushBlacks", post.CrushBlacks);
                channelSet.SetFloat("BurnHighlights", post.BurnHighlights);
                channelSet.SetFloat("Saturation", post.Saturation);
                channelSet.SetFloat("Cm2Factor", post.Cm2Factor);
                channelSet.SetFloat("FilmIso", post.FilmIso);
                channelSet.SetFloat("CameraShutter", post.CameraShutter);
                channelSet.SetFloat("FNumber", post.FNumber);
                channelSet.SetBoolean("EnableBloom", post.EnableBloomFilter);
                channelSet.SetFloat("BloomIntensity", post.BloomIntensity);
                channelSet.SetFloat("BloomRadius", post.BloomRadius);
                channelSet.SetFloat("BloomThreshold", post.BloomThreshold);

                channelSet.SetBoolean("ToonEnabled", camera.ToonEnabled);
                channelSet.SetColor3F("ToonEdgeColor", camera.ToonEdgeColor);
                channelSet.SetFloat("ToonDetailLevel", camera.ToonDetailLevel);
                channelSet.SetBoolean("ToonShadingColorOverrideChecked", camera.ToonShadingColorOverrideChecked);
                channelSet.SetColor3F("ToonShadingOverrideColor", camera.ToonShadingOverrideColor);

                // Style and preset are each written as one boolean per enum value:
                // ToonShadingStyle PlainShaded gives ToonShadingNormal false,
                // ToonShadingToonShaded false and ToonShadingPlainShaded true.
                channelSet.SetBoolean("ToonShadingNormal", camera.ToonShadingStyle == ToonShadingStyles.Normal); 
                channelSet.SetBoolean("ToonShadingToonShaded", camera.ToonShadingStyle == ToonShadingStyles.ToonShaded); 
                channelSet.SetBoolean("ToonShadingPlainShaded", camera.ToonShadingStyle == ToonShadingStyles.PlainShaded); 

                // ToonPresetCustom is written alongside the others; the reader tests all five with
                // GetBooleanBetweenTrueFalse before its plain boolean checks.
                channelSet.SetBoolean("ToonPresetBlackEdges", camera.ToonPreset == ToonPresets.BlackEdges); 
                channelSet.SetBoolean("ToonPresetWhiteOnBlack", camera.ToonPreset == ToonPresets.WhiteOnBlack); 
                channelSet.SetBoolean("ToonPresetBlackOnWhite", camera.ToonPreset == ToonPresets.BlackOnWhite); 
                channelSet.SetBoolean("ToonPresetAmbientOcclussion", camera.ToonPreset == ToonPresets.AmbientOcclussion); 
                channelSet.SetBoolean("ToonPresetCustom", camera.ToonPreset == ToonPresets.Custom);
            }

            // Every light property the reader applies is written here under the same name, with
            // Color as Color3.
            if (baseDataModel is ILightDataModel)
            {
                ILightDataModel light = (ILightDataModel)baseDataModel;
                channelSet.SetColor3("Color", light.Color);
                channelSet.SetFloat("ColorTemperature", light.ColorTemperature);
                channelSet.SetFloat("DirectionalIntensity", light.DirectionalIntensity);
                channelSet.SetFloat("PositionalIntensity", light.PositionalIntensity);
                channelSet.SetFloat("AreaLightSize", light.AreaLightSize);
                channelSet.SetFloat("AreaLightWidth", light.AreaLightWidth);
                channelSet.SetFloat("AreaLightLength", light.AreaLightLength);
                channelSet.SetFloat("AreaLightLengthCylinder", light.AreaLightLengthCylinder);
                channelSet.SetFloat("AreaLightRadiusCylinder", light.AreaLightRadiusCylinder);
                channelSet.SetFloat("SpotLightMinAngle", light.SpotLightMinAngle);
                channelSet.SetFloat("SpotLightMaxAngle", light.SpotLightMaxAngle);
                channelSet.SetBoolean("Visible", light.Visible);
            }

            IInventoryMaterialDataModel inventory = baseDataModel as IInventoryMaterialDataModel;
            if (inventory != null)
            {
                UserMaterial baseMaterial = inventory.Material;
                // A null material returns from the whole method, so background and decal channels
                // are not written for such a model.
                if (baseMaterial == null)
                    return;

                // Generic materials first write their parameter list; unlike the reader, the
                // reflection pass below then runs for every material, generic ones included.
                if (baseMaterial is IGenericUserMaterial)
                {
                    // The type test is made on the original material, and the parameters are read
                    // from a clone.
                    IGenericUserMaterial genericMaterial = (IGenericUserMaterial)baseMaterial.Clone();
                    foreach (MaterialParameterItem materialParameterItem in genericMaterial.MaterialParameterItemList)
                    {
                        if (materialParameterItem.ParameterValue is Color3F)
                        {
                            channelSet.SetColor3F("Material-" + materialParameterItem.ParameterName,
                                                         (Color3F)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is bool)
                        {
                            channelSet.SetBoolean("Material-" + materialParameterItem.ParameterName,
                                                                                    (bool)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is float)
                        {
                            channelSet.SetFloat("Material-" + materialParameterItem.ParameterName,
                                                                                    (float)materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is int)
                        {
                            // Int and double parameters are stored as floats through
                            // Convert.ToSingle; a large int such as 16777217 is stored as
                            // 16777216, the nearest float.
                            channelSet.SetFloat("Material-" + materialParameterItem.ParameterName,
                                                                                    Convert.ToSingle(materialParameterItem.ParameterValue));
                        }
                        else if (materialParameterItem.ParameterValue is double)
                        {
                            channelSet.SetFloat("Material-" + materialParameterItem.ParameterName,
                                                                                    Convert.ToSingle(materialParameterItem.ParameterValue));
                        }
                        else if (materialParameterItem.ParameterValue is Float2)
                        {
                            channelSet.SetFloat2("Material-" + materialParameterItem.ParameterName, (Float2) materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is Float3)
                        {
                            channelSet.SetFloat3("Material-" + materialParameterItem.ParameterName, (Float3) materialParameterItem.ParameterValue);
                        }
                        else if (materialParameterItem.ParameterValue is IParameterEnum)
                        {
                            // One boolean per enum entry, true only for the entry equal to StrRep:
                            // entries A, B and C with StrRep B write false, true and false.
                            IParameterEnum iParam = (IParameterEnum) materialParameterItem.ParameterValue;
                            foreach (string str in iParam.Entries)
                            {
                                channelSet.SetBoolean("Material-" + materialParameterItem.ParameterName + "-" + str, iParam.StrRep == str);
                            }
                        }
                        else
                        {
                            ILog log = LogManager.GetLogger("GenericMaterial Parameter Anmation");
                            log.Debug("The parametertype is not supported in Animations: " + materialParameterItem.ParameterValue.GetType());
                        }
                    }
                }

                // Reflection over a clone writes each writable float, Float3, bool, Color3,
                // Color3F, Color4 or Color4F property to Material- plus the property name, the
                // keys the reader's non-generic branch uses.
                UserMaterial materialClone = (UserMaterial)baseMaterial.Clone();
                    foreach (PropertyInfo childPropertyInfo in materialClone.GetType().GetProperties())
                    {
                        if (childPropertyInfo.CanWrite)
                        {
                            if (childPropertyInfo.PropertyType.Equals(typeof(float)))
                            {
                                channelSet.SetFloat("Material-" + childPropertyInfo.Name,
                                                            (float)childPropertyInfo.GetValue(materialClone, null));
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Float3)))
                            {
                                channelSet.SetFloat3("Material-" + childPropertyInfo.Name,
                                                            (Float3) childPropertyInfo.GetValue(materialClone, null));
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(bool)))
                            {
                                channelSet.SetBoolean("Material-" + childPropertyInfo.Name,
                                                            (bool)childPropertyInfo.GetValue(materialClone, null));
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color3)))
                            {
                                channelSet.SetColor3("Material-" + childPropertyInfo.Name,
                                                            (Color3)childPropertyInfo.GetValue(materialClone, null));
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color3F)))
                            {
                                channelSet.SetColor3F("Material-" + childPropertyInfo.Name,
                                                            (Color3F)childPropertyInfo.GetValue(materialClone, null));
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color4)))
                            {
                                channelSet.SetColor4("Material-" + childPropertyInfo.Name,
                                                            (Color4)childPropertyInfo.GetValue(materialClone, null));
                            }
                            else if (childPropertyInfo.PropertyType.Equals(typeof(Color4F)))
                            {
                                channelSet.SetColor4F("Material-" + childPropertyInfo.Name,
                                                            (Color4F)childPropertyInfo.GetValue(materialClone, null));
                            }
                        }
                    }

                // Built the same way as in the reader, so map names and channel keys line up
                // between writing and reading.
                var textureOperations = new List<(string name, TextureOperations texOps)>(
                    inventory.GetType().GetProperties().Where(property => property.PropertyType == typeof(TextureOperations))
                        .Select(property =>
                        {
                            TextureOperations texOp = (TextureOperations)property.GetValue(inventory);
                            return (property.Name, texOp);
                        })
                        .Where(t => t.texOp != null)
                );
                textureOperations.AddRange(inventory.TextureOperationsList.Select(t => (t.ParameterName, t)));

                // Writes all twelve fields of each operation under field, dash, map names; the
                // operations are read directly, without cloning.
                foreach ((string mapName, TextureOperations operations) in textureOperations)
                {
                    channelSet.SetFloat("Amplification-" + mapName, operations.Amplification);
                    channelSet.SetFloat3("ColorGain-" + mapName, operations.ColorGain);
                    channelSet.SetFloat("Hue-" + mapName, operations.Hue);
                    channelSet.SetFloat("Saturation-" + mapName, operations.Saturation);
                    channelSet.SetFloat("Value-" + mapName, operations.Value);
                    channelSet.SetFloat("ContrastFactor-" + mapName, operations.ContrastFactor);
                    channelSet.SetBoolean("EnableInversion-" + mapName, operations.EnableInversion);
                    channelSet.SetFloat("ShiftS-" + mapName, operations.ShiftS);
                    channelSet.SetFloat("ShiftT-" + mapName, operations.ShiftT);
                    channelSet.SetFloat("TileS-" + mapName, operations.TileS);
                    channelSet.SetFloat("TileT-" + mapName, operations.TileT);
                    channelSet.SetFloat("Rotation-" + mapName, operations.Rotation);
                }
            }

            if (baseDataModel is IBackgroundDataModel)
            {
                IBackgroundDataModel background = (IBackgroundDataModel)baseDataModel;
                channelSet.SetBoolean("EnableGroundShadow", background.EnableGroundShadow);
                channelSet.SetBoolean("FadedGroundShadow", background.FadedGroundShadow);
                channelSet.SetFloat("Reflectivity", background.Reflectivity);
                channelSet.SetFloat("GroundReflectionRoughness", background.GroundReflectionRoughness);
                channelSet.SetFloat("Brightness", background.Brightness);
                channelSet.SetFloat("Rotation", background.Rotation);
                channelSet.SetFloat("GammaCorrection", background.GammaCorrection);
                channelSet.SetFloat("ImageCenterHeight", background.ImageCenterHeight);
                channelSet.SetFloat("Radius", background.Radius);
                // true stands for any background type other than Sphere.
                channelSet.SetBoolean("BackgroundType", background.BackgroundType != BackgroundType.Sphere);
                channelSet.SetBoolean("FlipImageX", background.FlipImageX);
                channelSet.SetBoolean("CausticSamplingEnabled", background.CausticSamplingEnabled);
                channelSet.SetFloat("ShadowIntensity", background.ShadowIntensity);

                // A background without sky data still gets sky channels, filled from a new
                // EnvironmentPhysicalSkyData; the reader ignores them unless PhysicalSkyData is
                // set.
                EnvironmentPhysicalSkyData skyData = background.PhysicalSkyData ?? new EnvironmentPhysicalSkyData();

                channelSet.SetFloat("Haze", skyData.Haze);
                channelSet.SetFloat("RedBlueShift", skyData.RedBlueShift);
                channelSet.SetFloat("Saturation", skyData.Saturation);
                channelSet.SetFloat("HorizonBlur", skyData.HorizonBlur);
                channelSet.SetColor3("GroundColor", skyData.GroundColor);
                channelSet.SetColor3("NightColor", skyData.NightColor);
                channelSet.SetFloat("SunIntensity", skyData.SunIntensity);
                channelSet.SetFloat("SunSize", skyData.SunSize);
                channelSet.SetFloat("SunGlow", skyData.SunGlow);
                channelSet.SetFloat("Latitude", skyData.Latitude);
                channelSet.SetFloat("Longitude", skyData.Longitude);
                channelSet.SetTime(skyData.Time);
            }

            // Writes only the five texture fields the decal reader applies, without a map-name
            // suffix.
            if (baseDataModel is IDecalDataModel)
            {
                IDecalDataModel decal = (IDecalDataModel)baseDataModel;
                channelSet.SetFloat("Opacity", decal.Opacity);
                channelSet.SetMatrix34("LocalSpaceProjection", decal.LocalSpaceProjection);
                TextureOperations texOps = decal.TextureOperations;
                channelSet.SetFloat("ShiftS", texOps.ShiftS);
                channelSet.SetFloat("ShiftT", texOps.ShiftT);
                channelSet.SetFloat("TileS", texOps.TileS);
                channelSet.SetFloat("TileT", texOps.TileT);
                channelSet.SetFloat("Rotation", texOps.Rotation);
            }
        }

        /// <summary>
        /// Performs the data exchange between to Data Models by using the channelset concept
        /// </summary>
        /// <param name="source">BaseDataModel where the features are extracted</param>
        /// <param name="target">BaseDataModel where the features are injected</param>
        public static void ApplyDataModelToDataModel(IBaseDataModel source, IBaseDataModel target, IChanger changer)
        {
            // A new channel set serves as a temporary carrier: every channel the source writes is
            // available to the target, and channels the source did not write are read with the
            // target's own values as defaults.
            AnimationKeyframeChannelSet channelSet = new AnimationKeyframeChannelSet();
            ApplyDataModelToChannelSet(source, channelSet);
            // The target may be a different kind of model; only blocks for interfaces it
            // implements read the carried channels, so a source's Position matrix reaches any
            // positionable target.
            ApplyChannelSetToDataModel(target, changer, channelSet);
            
        }

        /// <summary>
        /// evaluation of correspondence between current data model parameter and its animation state
        /// </summary>
        /// <param name="baseDataModel">an animatable data model versus channel set</param>
        /// <param name="parameter">a parameter within the channel set to be checked</param>
        public static bool IsParameterAnimated(IAnimatableDataModel baseDataModel, string parameter)
        {
            // Answers with data-model property names, the names passed to the changer, not channel
            // names: a model instance is asked about Active, which is animated through the Visible
            // channel.
            if (baseDataModel is IModelInstanceDataModel)
            {
                if (parameter == "Active"
                    || parameter == "Opacity"
                    )
                    return true;
            }
            // PatternData covers the whole pattern object, which the reader replaces as one
            // property.
            if (baseDataModel is IPatternInstanceDm)
            {
                if (parameter.Equals("Active")
                    || parameter.Equals("Opacity")
                    || parameter.Equals("PatternData")
                    || parameter.Equals("ShowInEnvironmentPassesOnly")
                    )
                    return true;
            }
            if (baseDataModel is ICutPlaneDataModel)
            {
                if (parameter == "Active")
                    return true;
            }
            if (baseDataModel is IPartInstanceDataModel)
            {
                if (parameter == "Visible"
                    || parameter == "Opacity"
                    || parameter == "IsShadowCatcher"
                    || parameter == "ShadowCatcherIntensity"
                    || parameter == "ShadowCatcherReflection"
                    || parameter == "ShadowCatcherRoughness"
                    )
                    return true;
            }
            // Checks run in the apply order and return at the first match, so a model implementing
            // several interfaces counts as animated for the union of their lists.
            if (baseDataModel is IPositionableDataModel)
            {
                if (parameter == "Position")
                    return true;
            }
            if (baseDataModel is IAimableDataModel)
            {
                if (parameter == "Target")
                    return true;
            }
            // PostProcessingData stands for all post-processing channels, which the reader writes
            // back as one object.
            if (baseDataModel is ICameraDataModel)
            {
                if (parameter == "PerspectiveVFieldOfView"
                    || parameter == "DepthOfFieldDistance"
                    || parameter == "OrthoHeight"
                    || parameter == "ApertureRadius"
                    || parameter == "PostProcessingData"
                    || parameter == "SphericalCameraOrientation"
                    || parameter == "EnableMotionBlur"
                    || parameter == "MotionBlurShutterTime"
                    || parameter == "ToonEnabled"
                    || parameter == "ToonEdgeColor"
                    || parameter == "ToonDetailLevel"
                    || parameter == "ToonShadingColorOverrideChecked"
                    || parameter == "ToonShadingOverrideColor"
                    || parameter == "ToonPreset"
                    || parameter == "ToonShadingStyle"
                    )
                    return true;
            }
            if (baseDataModel is ILightDataModel)
            {
                if (parameter == "Color"
                    || parameter == "ColorTemperature"
                    || parameter == "DirectionalIntensity"
                    || parameter == "PositionalIntensity"
                    || parameter == "AreaLightSize"
                    || parameter == "AreaLightWidth"
                    || parameter == "AreaLightLength"
                    || parameter == "AreaLightLengthCylinder"
                    || parameter == "AreaLightRadiusCylinder"
                    || parameter == "SpotLightMinAngle"
                    || parameter == "SpotLightMaxAngle"
                    || parameter == "Visible"
                    )
                    return true;
            }
            // Material, the seven named texture-operation properties and TextureOperationsList are
            // the properties the material block can change.
            if (baseDataModel is IInventoryMaterialDataModel)
            {
                if (parameter == "Material"
                    || parameter == "AnisotropicTextureOperations"
                    || parameter == "BumpTextureOperations"
                    || parameter == "DiffuseTextureOperations"
                    || parameter == "MetallicTextureOperations"
                    || parameter == "RoughnessTextureOperations"
                    || parameter == "SpecularTextureOperations"
                    || parameter == "TransparencyTextureOperations"
                    || parameter == "TextureOperationsList")
                    return true;
            }
            // PhysicalSkyData stands for all sky channels, Time included.
            if (baseDataModel is IBackgroundDataModel)
            {
                if (parameter == "Reflectivity"
                    || parameter == "GroundReflectionRoughness"
                    || parameter == "EnableGroundShadow"
                    || parameter == "FadedGroundShadow"
                    || parameter == "Brightness"
                    || parameter == "Rotation"
                    || parameter == "GammaCorrection"
                    || parameter == "PhysicalSkyData"
                    || parameter == "ImageCenterHeight"
                    || parameter == "Radius"
                    || parameter == "BackgroundType"
                    || parameter == "FlipImageX"
                    || parameter == "CausticSamplingEnabled"
                    || parameter == "ShadowIntensity"
                    )
                    return true;
            }
            // TextureOperations covers the five decal texture fields the reader applies.
            if (baseDataModel is IDecalDataModel)
            {
                if (parameter == "Opacity"
                    || parameter == "LocalSpaceProjection"
                    || parameter == "TextureOperations"
                    )
                    return true;
            }
            // Any name not listed for the model's interfaces, and any model matching none of them,
            // gives false.
            return false;
        }
    }
}
