/*
 * Adapts the inventory material held in DataModel into a flat set of properties for an editing
 * view. Each property reads a named entry through GetUserMaterialProperty, writes it back through
 * one of the base-class setters, and converts between the stored form and the shown form on the
 * way. The conversions include a 0–100 mapping over a MaterialParameterRanges range, a ×1000
 * thickness scale, radians to degrees, and inverted or complemented flags. Colors are written with
 * TemporarilySetUserMaterialProperty, and FinalizeUserMaterialProperties is called only when
 * IsEditingColors switches from true to false. Anisotropic settings and the PBR workflow instead
 * push cloned objects through the changer, while IntensityMax and GlassThicknessMax are local
 * upper limits that widen when a larger value is set or loaded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Color = System.Windows.Media.Color;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    /// <summary>
    /// View model over one user material. Its own state is only the two maximum fields, the
    /// color-editing flag and FeatureSettings; every other value is fetched through base-class
    /// accessors on each get, so nothing is cached here between calls.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class UserMaterialViewModel : BaseUserMaterialViewModel
    {
        /// <summary>
        /// Fixed choice list returned by EmissiveFacingTypes: Front, then Both. It is static and
        /// shared by every instance, so any change to it would show in all of them.
        /// </summary>
        private static readonly IEnumerable<EmissiveFacingEnum> emissiveFacingTypesList =
            new List<EmissiveFacingEnum>
            {
                EmissiveFacingEnum.Front,
                EmissiveFacingEnum.Both
            };

        /// <summary>
        /// True while a color edit is in progress; IsEditingColors decides what leaving that state
        /// triggers.
        /// </summary>
        private bool isEditingColors;
        /// <summary>
        /// Assigned once in the constructor; the private setter keeps outside code from replacing
        /// it.
        /// </summary>
        public IFeatureSettings FeatureSettings { get; private set; }

        /// <summary>
        /// Every dependency except featureSettings is forwarded to the base constructor in the same
        /// order; featureSettings is the only one kept by this class.
        /// </summary>
        public UserMaterialViewModel(IUiChanger changer, 
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider, 
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUserSettings userSettings,
            IAnimationAssetAccessor animationAssetAccessor,
            IUiPositionChanger positionChanger,
            IDeveloperSettings developerSettings,
            IFeatureSettings featureSettings,
            IComposerProductSettings productSettings)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, animationAssetAccessor, positionChanger, developerSettings, productSettings)
        {
            FeatureSettings = featureSettings;
        }

        /// <summary>
        /// Only the setter is overridden, so reads fall through to the base getter.
        /// </summary>
        public override IInventoryMaterialDataModel DataModel
        {           
            set
            {
                // The base assignment has to run first, because the checks below read
                // GlassThickness and Intensity from the newly assigned material. In the other
                // order the limits would be widened against the previous material.
                base.DataModel = value;

                // Skipping on null keeps the property reads below from running when no model is
                // assigned.
                if (DataModel != null)
                {
                    // GlassThickness and GlassThicknessMax are scaled by 1000, so the max has to follow the thickness,
                    // otherwise the glass thickness gets clamped.
                    if (GlassThickness > GlassThicknessMax)
                    {
                        // Example: a stored ColorDensity of 1.5 reads as GlassThickness 1500,
                        // which is above the default max (1.0 stored, 1000 shown), so the max
                        // becomes 1500 and its field holds 1.5.
                        GlassThicknessMax = GlassThickness;
                    }

                    // Same widening for intensity: a loaded 12000 against the default 10000 raises
                    // IntensityMax to 12000. The limits only grow here, so loading a material with
                    // smaller values later leaves them as they are.
                    if (Intensity > IntensityMax)
                    {
                        IntensityMax = Intensity;
                    }
                }
            }
        }

        /// <summary>
        /// Linear map of val from [rng.X, rng.Y] to a percentage. Example: rng (0, 2) and val 0.5
        /// give (0.5 − 0) / (2 − 0) × 100 = 25. Nothing clamps the result, so values outside the
        /// range fall below 0 or above 100. Equal ends make the float division yield infinity or
        /// NaN rather than throw.
        /// </summary>
        private static float MapTo0100(float val, Float2 rng)
        {
            return ((val - rng.X) / (rng.Y - rng.X)) * 100.0f;
        }

        /// <summary>
        /// Inverse of MapTo0100: with rng (0, 2), 25 becomes 0 + 2 × 0.25 = 0.5. There is no
        /// clamping, so 150 gives 3.
        /// </summary>
        private static float MapFrom0100(float val, Float2 rng)
        {
            return rng.X + ((rng.Y - rng.X) * (val * 0.01f));
        }

        //From 0-100 to 0-1
        private static float MapDistortionFrom(float val)
        {
            // Example: 35 becomes 0.35. val is a float, so the 100 is promoted and no integer
            // division happens.
            return val / 100;
        }

        /// <summary>
        /// Inverse of MapDistortionFrom: a stored 0.35 shows as 35. Unlike MapTo0100 it uses no
        /// parameter range and treats the stored distortion as a 0–1 fraction.
        /// </summary>
        private static float MapDistortionTo(float val)
        {
            return val * 100;
        }

        /// <summary>
        /// Controls when color edits made through TemporarilySetUserMaterialProperty are finalized.
        /// </summary>
        public bool IsEditingColors
        {
            get { return isEditingColors; }
            set
            {
                // Assigning the current value again does nothing, so a repeated binding update
                // cannot finalize twice.
                if (isEditingColors == value)
                {
                    return;
                }

                // Only the true-to-false transition finalizes, while false-to-true just records
                // the flag. Finalize runs before the field changes, so IsEditingColors still reads
                // true while it executes.
                if (isEditingColors)
                {
                    if (!value)
                    {
                        FinalizeUserMaterialProperties();
                    }
                }

                isEditingColors = value;
            }
        }

        /// <summary>
        /// Color setters convert the media color to Color3F, store it through the temporary path
        /// and then raise a notification; none of them calls FinalizeUserMaterialProperties itself.
        /// </summary>
        public Color DiffuseColor
        {
            get { return GetUserMaterialProperty<Color3F>("DiffuseColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("DiffuseColor", value.ToColor3F());
                RaiseThisPropertyChanged("DiffuseColor");
            }
        }

        public Color SpecularColor
        {
            get { return GetUserMaterialProperty<Color3F>("SpecularColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("SpecularColor", value.ToColor3F());
                RaiseThisPropertyChanged("SpecularColor");
            }
        }
        /// <summary>
        /// Same pattern as DiffuseColor, applied to the Transmission entry.
        /// </summary>
        public Color Transmission
        {
            get { return GetUserMaterialProperty<Color3F>("Transmission").ToMediaColor(); }
            set
            {                             
                TemporarilySetUserMaterialProperty("Transmission", value.ToColor3F());
                RaiseThisPropertyChanged("Transmission");
            }
        }
        /// <summary>
        /// Same pattern, stored under DiffuseTransmission.
        /// </summary>
        public Color DiffuseTransmission
        {
            get { return GetUserMaterialProperty<Color3F>("DiffuseTransmission").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("DiffuseTransmission", value.ToColor3F());
                RaiseThisPropertyChanged("DiffuseTransmission");
            }
        }

        public Color Color
        {
            get { return GetUserMaterialProperty<Color3F>("Color").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("Color", value.ToColor3F());
                RaiseThisPropertyChanged("Color");
            }
        }

        public Color EmissiveColor
        {
            get { return GetUserMaterialProperty<Color4F>("Color").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("Color", value.ToColor4F());
                RaisePropertyChanged("Color");
            }
        }

        public Color ReflectionColor
        {
            get { return GetUserMaterialProperty<Color3F>("ReflectionColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("ReflectionColor", value.ToColor3F());
                RaiseThisPropertyChanged("ReflectionColor");
            }
        }

        /// <summary>
        /// Reads and writes a four-component Color4F under the EmissiveColor entry, unlike the
        /// three-component colors around it; the notification carries this property's name, not the
        /// stored key.
        /// </summary>
        public Color EmissiveColorGeneric
        {
            get { return GetUserMaterialProperty<Color4F>("EmissiveColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("EmissiveColor", value.ToColor4F());
                RaiseThisPropertyChanged("EmissiveColorGeneric");
            }
        }

        /// <summary>
        /// Written directly through SetUserMaterialProperty, and no notification is raised here,
        /// unlike the color setters.
        /// </summary>
        public EmissiveFacingEnum EmissiveFacing
        {
            get { return GetUserMaterialProperty<EmissiveFacingEnum>("EmissiveFacing"); }
            set
            {
                SetUserMaterialProperty("EmissiveFacing", value);
            }
        }
        /// <summary>
        /// Returns the same static list on every call.
        /// </summary>
        public IEnumerable<EmissiveFacingEnum> EmissiveFacingTypes { get { return emissiveFacingTypesList; } }      
        
        /// <summary>
        /// Stored unscaled. Writing also widens IntensityMax, so a newly set value never sits above
        /// the exposed maximum.
        /// </summary>
        public float Intensity
        {
            get { return GetUserMaterialProperty<float>("Intensity"); }
            set
            {
                // Negative input is clamped to 0, so −3 is stored as 0.
                float newValue = Math.Max(value, 0);

                // The check is made on the raw input, so only an exact 1.0 is replaced by 0.99999;
                // 0.9999999 or 1.0000001 pass through unchanged.
                if (value == 1.0f)
                {
                    newValue = 0.99999f;
                }

                // Stores the adjusted value, then notifies, then widens the maximum; IntensityMax
                // raises its own notification if it changes.
                SetUserMaterialFloatProperty("Intensity", newValue);
                RaiseThisPropertyChanged("Intensity");

                // Example: setting 15000 with the default max of 10000 stores 15000 and lifts
                // IntensityMax to 15000.
                if (newValue > IntensityMax)
                {
                    IntensityMax = newValue;
                }
            }
        }

        /// <summary>
        /// Upper limit for Intensity, kept only in this view model. It starts at 10000 and is
        /// raised by the Intensity setter and the DataModel setter.
        /// </summary>
        private float intensityMax = 10000.0f;
        public float IntensityMax
        {
            get { return intensityMax; }
            set
            {
                // A value within MathHelpers.FloatingEqual of the current one is ignored, which
                // also suppresses the notification.
                if (MathHelpers.FloatingEqual(value, intensityMax))
                {
                    return;
                }

                intensityMax = value;



                RaiseThisPropertyChanged("IntensityMax");
            }
        }

        /// <summary>
        /// Shown as 0–100 across MaterialParameterRanges.Roughness and stored in that range's
        /// units. Writing 25 stores the value a quarter of the way from the range's low end to its
        /// high end.
        /// </summary>
        public float Roughness
        {
            get { return MapTo0100(GetUserMaterialProperty<float>("Roughness"), MaterialParameterRanges.Roughness); }
            set
            {
                float newValue = MapFrom0100(value, MaterialParameterRanges.Roughness);
                SetUserMaterialFloatProperty("Roughness", newValue);
            }
        }

        /// <summary>
        /// Uses the same Roughness range as Roughness, applied to the separate InsideRoughness
        /// entry.
        /// </summary>
        public float InsideRoughness
        {
            get { return MapTo0100(GetUserMaterialProperty<float>("InsideRoughness"), MaterialParameterRanges.Roughness); }
            set
            {
                float newValue = MapFrom0100(value, MaterialParameterRanges.Roughness);
                SetUserMaterialFloatProperty("InsideRoughness", newValue);
            }
        }

        /// <summary>
        /// Stored and shown unscaled, with no range mapping or clamping in this class.
        /// </summary>
        public float IndexOfRefraction
        {
            get { return GetUserMaterialProperty<float>("IndexOfRefraction"); }
            set
            {
                SetUserMaterialFloatProperty("IndexOfRefraction", value);
            }
        }
    
        public float Clearcoat
        {
            get { return MapTo0100(GetUserMaterialProperty<float>("IndexOfRefraction"), MaterialParameterRanges.PaintClearcoat); }
            set
            {
                float newValue = MapFrom0100(value, MaterialParameterRanges.PaintClearcoat);
                SetUserMaterialFloatProperty("IndexOfRefraction", newValue);
            }
        }

        /// <summary>
        /// Percentage mapping over MaterialParameterRanges.PaintClearcoatRoughness, in the same way
        /// as Roughness.
        /// </summary>
        public float ClearcoatRoughness
        {
            get { return MapTo0100(GetUserMaterialProperty<float>("ClearcoatRoughness"), MaterialParameterRanges.PaintClearcoatRoughness); }
            set
            {
                float newValue = MapFrom0100(value, MaterialParameterRanges.PaintClearcoatRoughness);
                SetUserMaterialFloatProperty("ClearcoatRoughness", newValue);
            }
        }

        public bool ShowClearcoatHighlight
        {
            get { return GetUserMaterialProperty<bool>("ShowClearcoatHighlight"); }
            set
            {
                SetUserMaterialProperty("ShowClearcoatHighlight", value);
            }
        }

        /// <summary>
        /// Unscaled, like IndexOfRefraction, but stored in its own entry.
        /// </summary>
        public float IndexOfRefractionOut
        {
            get { return GetUserMaterialProperty<float>("IndexOfRefractionOut"); }
            set
            {
                SetUserMaterialFloatProperty("IndexOfRefractionOut", value);
            }
        }

        /// <summary>
        /// Shares the ColorDensity entry with the ColorDensity property but shows it ×1000: a
        /// stored 0.002 reads as 2, and writing 2 stores 0.002. Both properties therefore change
        /// together, each in its own units.
        /// </summary>
        public float GlassThickness 
        {
            get { return GetUserMaterialProperty<float>("ColorDensity") * 1000f ; }
           
            set
            {
                SetUserMaterialFloatProperty("ColorDensity", value / 1000f);

                // The comparison uses the ×1000 units of GlassThicknessMax's getter, so setting
                // 1500 against the default max (1000 shown) raises the max to 1500.
                if (value > GlassThicknessMax)
                {
                    GlassThicknessMax = value;
                }
            }
        }

        /// <summary>
        /// Held in stored units (÷1000); the default 1.0 is exposed as 1000.
        /// </summary>
        private float glassThicknessMax = 1.0f;
        public float GlassThicknessMax
        {
            get { return glassThicknessMax * 1000f; }
            set
            {
                // Converts the shown value back to stored units first, so the equality check and
                // the field use the same scale as the ColorDensity entry.
                float newMax = value / 1000.0f;

                if (MathHelpers.FloatingEqual(newMax, glassThicknessMax))
                {
                    return;
                }

                glassThicknessMax = newMax;
               
                RaiseThisPropertyChanged("GlassThicknessMax");
            }
        }

        /// <summary>
        /// Reads the same entry as GlassThickness, but as a 0–100 percentage of
        /// MaterialParameterRanges.GlassColorDensity instead of ×1000.
        /// </summary>
        public float ColorDensity
        {
            get { return MapTo0100(GetUserMaterialProperty<float>("ColorDensity"), MaterialParameterRanges.GlassColorDensity); }
            set
            {
                SetUserMaterialFloatProperty("ColorDensity", MapFrom0100(value, MaterialParameterRanges.GlassColorDensity)); 
            }
        }

        public Color GlassColor
        {
            get { return GetUserMaterialProperty<Color3F>("GlassColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("GlassColor", value.ToColor3F());

            }
        }

        /// <summary>
        /// Shown as Reflectivity but stored under ReflectivityMin, unscaled.
        /// </summary>
        public float Reflectivity
        {
            get { return GetUserMaterialProperty<float>("ReflectivityMin"); }
            set
            {
                SetUserMaterialFloatProperty("ReflectivityMin", value);
            }
        }

        public float AbbeNumber
        {
            get { return GetUserMaterialProperty<float>("AbbeNumber"); }
            set
            {
                SetUserMaterialFloatProperty("AbbeNumber", value);
            }
        }

        /// <summary>
        /// Notifies explicitly after the write, which the other plain boolean setters in this class
        /// do not do.
        /// </summary>
        public bool TwoSidedRendering
        {
            get { return GetUserMaterialProperty<bool>("TwoSidedRendering"); }
            set
            {
                SetUserMaterialProperty("TwoSidedRendering", value);
                RaiseThisPropertyChanged("TwoSidedRendering");
            }
        }

        /// <summary>
        /// Shown as FilmIOR, stored under FilmIndexOfRefraction.
        /// </summary>
        public float FilmIOR
        {
            get { return GetUserMaterialProperty<float>("FilmIndexOfRefraction"); }
            set
            {
                SetUserMaterialFloatProperty("FilmIndexOfRefraction", value);
                RaiseThisPropertyChanged("FilmIOR");
            }
        }

        public float FilmThickness
        {

            get { return GetUserMaterialProperty<float>("FilmThickness"); }
            set
            {
                SetUserMaterialFloatProperty("FilmThickness", value);
                RaiseThisPropertyChanged("FilmThickness");
            }
        }




        /// <summary>
        /// Complement of the stored minimum multiplier: a stored 0.8 reads as 0.2, and writing 0.3
        /// stores 0.7. Nothing clamps it, so a value above 1 stores a negative multiplier.
        /// </summary>
        public float FilmThicknessRandomness
        {
            get { return 1.0f - GetUserMaterialProperty<float>("FilmThicknessMinMultiplier"); }
            set
            {
                SetUserMaterialFloatProperty("FilmThicknessMinMultiplier", 1.0f - value);
                RaiseThisPropertyChanged("FilmThicknessRandomness");
            }
        }


        public Color AbsorptionColor
        {
            get { return GetUserMaterialProperty<Color3F>("AbsorptionColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("AbsorptionColor", value.ToColor3F());
            }
        }

        /// <summary>
        /// Stored and shown unscaled.
        /// </summary>
        public float ScatteringCoefficient
        {
            get { return GetUserMaterialProperty<float>("ScatteringCoefficient"); }
            set
            {
                SetUserMaterialFloatProperty("ScatteringCoefficient", value);
            }
        }

       
        /// <summary>
        /// Anisotropic and backscatter materials hold roughness on the material object rather than
        /// as a named entry, so this property works on a clone of DataModel.Material. It needs a
        /// non-null DataModel, and a clone that is not a UserMaterial makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public float AnisotropicRoughness
        {
            get
            {
                UserMaterial mat = (UserMaterial)DataModel.Material.Clone();
                // The type checks run in order, AnisotropicMaterial first and then
                // BackscatterMaterial; any other material type reads as 0.
                if (mat is AnisotropicMaterial)
                {
                    // The getter reads CenterRoughness. If the AnisotropicRoughness range were (0,
                    // 1), a CenterRoughness of 0.4 would read as 40.
                    return MapTo0100(((AnisotropicMaterial)mat).CenterRoughness, MaterialParameterRanges.AnisotropicRoughness);
                }
                else if (mat is BackscatterMaterial)
                {
                    return MapTo0100(((BackscatterMaterial)mat).CenterRoughness, MaterialParameterRanges.AnisotropicRoughness);
                }
                return 0f;
            }
                
            set
            {
                // Edits a clone and submits the whole material as one Material property change
                // through the changer, instead of mutating the instance DataModel holds.
                UserMaterial mat = (UserMaterial)DataModel.Material.Clone();
                if (mat is AnisotropicMaterial)
                {
                    var anisoMat = (AnisotropicMaterial)mat;
                    var roughness = MapFrom0100(value, MaterialParameterRanges.AnisotropicRoughness);
                    // Keeps the current Distortion and replaces only the roughness, because
                    // SetFromRoughnessAndDistortion takes both together.
                    anisoMat.SetFromRoughnessAndDistortion(roughness, anisoMat.Distortion);
                    changer.ChangeProperty((IBaseDataModel)DataModel, "Material", mat);
                }
                else if (mat is BackscatterMaterial)
                {
                    var backscatMat = (BackscatterMaterial)mat;
                    var roughness = MapFrom0100(value, MaterialParameterRanges.AnisotropicRoughness);
                    backscatMat.SetFromRoughnessAndDistortion(roughness, backscatMat.Distortion);
                    // Same submission as the anisotropic branch. A material of any other type
                    // falls through both branches, and the setter makes no change.
                    changer.ChangeProperty((IBaseDataModel)DataModel, "Material", mat);
                }
            }
        }
        public float AnisotropicRotation
        {
            // Stored in radians, shown in degrees: π/2 reads as 90, and writing 90 stores π/2.
            // There is no wrapping, so 450 stores 2.5π.
            get { return GetUserMaterialProperty<float>("AnisotropyRotation") / (float) Math.PI * 180.0f; }
            set { SetUserMaterialFloatProperty("AnisotropyRotation", value * (float) Math.PI / 180.0f); }
        }
        public float AnisotropicDistortion
        {
            get
            {
                // Mirrors AnisotropicRoughness: clone, check the two material types in the same
                // order, and return 0 for any other type.
                UserMaterial mat = (UserMaterial)DataModel.Material.Clone();
                if (mat is AnisotropicMaterial)
                {
                    // Distortion is shown ×100, so 0.35 reads as 35.
                    return MapDistortionTo(((AnisotropicMaterial)mat).Distortion);
                }
                else if (mat is BackscatterMaterial)
                {
                    return MapDistortionTo(((BackscatterMaterial)mat).Distortion);
                }

                return 0f;
            }
            set
            {
                UserMaterial mat = (UserMaterial)DataModel.Material.Clone();
                if (mat is AnisotropicMaterial)
                {
                    var anisoMat = (AnisotropicMaterial)mat;
                    var distortion = MapDistortionFrom(value);
                    // Keeps the material's current Roughness and replaces only the distortion, the
                    // counterpart of the roughness setter, which keeps Distortion.
                    anisoMat.SetFromRoughnessAndDistortion(anisoMat.Roughness, distortion);
                    changer.ChangeProperty((IBaseDataModel)DataModel, "Material", mat);
                }
                else if (mat is BackscatterMaterial)
                {
                    var backscatMat = (BackscatterMaterial)mat;
                    var distortion = MapDistortionFrom(value);
                    backscatMat.SetFromRoughnessAndDistortion(backscatMat.Roughness, distortion);
                    changer.ChangeProperty((IBaseDataModel)DataModel, "Material", mat);
                }
            }
        }

        /// <summary>
        /// Same color pattern, stored under BaseColor.
        /// </summary>
        public Color BaseColor
        {
            get { return GetUserMaterialProperty<Color3F>("BaseColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("BaseColor", value.ToColor3F());
                RaiseThisPropertyChanged("BaseColor");
            }
        }

        public Color BaseEdgeColor
        {
            get { return GetUserMaterialProperty<Color3F>("BaseEdgeColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("BaseEdgeColor", value.ToColor3F());
                RaiseThisPropertyChanged("BaseEdgeColor");
            }
        }

        /// <summary>
        /// Stored and shown unscaled.
        /// </summary>
        public float BaseEdgeBias
        {
            get { return GetUserMaterialProperty<float>("BaseEdgeBias"); }
            set
            {
                SetUserMaterialFloatProperty("BaseEdgeBias", value);
            }
        }


        public Color MetalColor
        {
            get { return GetUserMaterialProperty<Color3F>("MetalColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("MetalColor", value.ToColor3F());
                RaiseThisPropertyChanged("MetalColor");
            }
        }

        public Color ClearCoatColor
        {
            get { return GetUserMaterialProperty<Color3F>("ClearCoatColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("ClearCoatColor", value.ToColor3F());
                RaiseThisPropertyChanged("ClearCoatColor");
            }
        }

        /// <summary>
        /// Percentage mapping over MaterialParameterRanges.MetallicPaintMetalRoughness.
        /// </summary>
        public float MetalRoughness
        {
            get { return MapTo0100(GetUserMaterialProperty<float>("MetalRoughness"), MaterialParameterRanges.MetallicPaintMetalRoughness); }
            set
            {
                float newValue = MapFrom0100(value, MaterialParameterRanges.MetallicPaintMetalRoughness);
                SetUserMaterialFloatProperty("MetalRoughness", newValue);
            }
        }

        /// <summary>
        /// Percentage mapping over MaterialParameterRanges.MetallicPaintMetalCoverage.
        /// </summary>
        public float MetalCoverage
        {
            get { return MapTo0100(GetUserMaterialProperty<float>("MetalCoverage"), MaterialParameterRanges.MetallicPaintMetalCoverage); }
            set
            {
                float newValue = MapFrom0100(value, MaterialParameterRanges.MetallicPaintMetalCoverage);
                SetUserMaterialFloatProperty("MetalCoverage", newValue);
            }
        }

        /// <summary>
        /// Shown as MetallicPaintFlakes, stored under EnableFlakes.
        /// </summary>
        public bool MetallicPaintFlakes
        {
            get { return GetUserMaterialProperty<bool>("EnableFlakes"); }
            set
            {
                SetUserMaterialProperty("EnableFlakes", value);
            }
        }
        /// <summary>
        /// Shown as MetalFlakeDistribution, stored under MetalDistribution, unscaled.
        /// </summary>
        public float MetalFlakeDistribution
        {
            get { return GetUserMaterialProperty<float>("MetalDistribution"); }
            set
            {
                SetUserMaterialFloatProperty("MetalDistribution", value);
            }
        }
        public float MetalFlakeAngleDistribution
        {
            get { return GetUserMaterialProperty<float>("MetalFlakeAngleDistribution"); }
            set
            {
                SetUserMaterialFloatProperty("MetalFlakeAngleDistribution", value);
            }
        }

        public Color TransparencyColor
        {
            get { return GetUserMaterialProperty<Color3F>("TransparencyColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("TransparencyColor", value.ToColor3F());
                RaiseThisPropertyChanged("TransparencyColor");
            }
        }

        /// <summary>
        /// Reads and writes the same DiffuseColor entry as DiffuseColor, so both view properties
        /// show one stored value.
        /// </summary>
        public Color DiffuseColorLook2
        {
            get { return GetUserMaterialProperty<Color3F>("DiffuseColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("DiffuseColor", value.ToColor3F());
                RaisePropertyChanged("DiffuseColor");
            }
        }

        /// <summary>
        /// Stored under SpecularBaseColor, an entry separate from the one SpecularColor uses.
        /// </summary>
        public Color SpecularColorLook2
        {
            get { return GetUserMaterialProperty<Color3F>("SpecularBaseColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("SpecularBaseColor", value.ToColor3F());
                RaisePropertyChanged("SpecularColor");
            }
        }

        public Color AmbientColor
        {
            get { return GetUserMaterialProperty<Color3F>("AmbientColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("AmbientColor", value.ToColor3F());
                RaiseThisPropertyChanged("AmbientColor");
            }
        }

        /// <summary>
        /// Stored under EmissiveBaseColor as a three-component color.
        /// </summary>
        public Color EmissiveColorLook2
        {
            get { return GetUserMaterialProperty<Color3F>("EmissiveBaseColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("EmissiveBaseColor", value.ToColor3F());
                RaisePropertyChanged("EmissiveColor");
            }
        }

        public Color TransparencyColorLook2
        {
            get { return GetUserMaterialProperty<Color3>("TransparencyColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("TransparencyColor", value.ToColor3());
                RaiseThisPropertyChanged("TransparencyColorLook2");
            }
        }

        /// <summary>
        /// Shares the Transparency entry with Transparency but shows it as a percentage: a stored
        /// 0.4 reads as 40, and writing 40 stores 0.4.
        /// </summary>
        public float TransparencyLook2
        {
            get { return GetUserMaterialProperty<float>("Transparency") * 100.0f; }
            set
            {
                SetUserMaterialFloatProperty("Transparency", value / 100.0f);
            }
        }

        public float EmissionIntensity
        {
            get { return GetUserMaterialProperty<float>("EmissionIntensity"); }
            set
            {
                SetUserMaterialFloatProperty("EmissionIntensity", value);
            }
        }

        public float SpecularExponent
        {
            get { return GetUserMaterialProperty<float>("SpecularExponent"); }
            set
            {
                SetUserMaterialFloatProperty("SpecularExponent", value);
            }
        }

        /// <summary>
        /// Same entry as TransparencyLook2, stored and shown unscaled.
        /// </summary>
        public float Transparency
        {
            get { return GetUserMaterialProperty<float>("Transparency"); }
            set
            {
                SetUserMaterialFloatProperty("Transparency", value);
            }
        }

        public bool EnableBlendAttributes
        {
            get { return GetUserMaterialProperty<bool>("EnableBlendAttributes"); }
            set
            {
                SetUserMaterialProperty("EnableBlendAttributes", value);
            }
        }

        /// <summary>
        /// The blend value is stored as is, with no conversion.
        /// </summary>
        public Blend SourceBlend
        {
            get { return GetUserMaterialProperty<Blend>("SourceBlend"); }
            set
            {
                SetUserMaterialProperty("SourceBlend", value);
            }
        }

        public Blend DestinationBlend
        {
            get { return GetUserMaterialProperty<Blend>("DestinationBlend"); }
            set
            {
                SetUserMaterialProperty("DestinationBlend", value);
            }
        }

        public bool ReflectionIsActive
        {
            get { return GetUserMaterialProperty<bool>("ReflectionIsActive"); }
            set
            {
                SetUserMaterialProperty("ReflectionIsActive", value);
            }
        }

        public bool ReflectionIsColored
        {
            get { return GetUserMaterialProperty<bool>("ReflectionIsColored"); }
            set
            {
                SetUserMaterialProperty("ReflectionIsColored", value);
            }
        }

        public float ReflectivityLook2
        {
            get { return GetUserMaterialProperty<float>("Reflectivity"); }
            set
            {
                SetUserMaterialFloatProperty("Reflectivity", value);
            }
        }

        /// <summary>
        /// Inverted flag: true here stores ReflectionDistortedByBump as false, and the reverse.
        /// </summary>
        public bool UseClearcoatLook2
        {
            get { return !GetUserMaterialProperty<bool>("ReflectionDistortedByBump"); }
            set
            {
                SetUserMaterialProperty("ReflectionDistortedByBump", !value);
            }
        }

        public bool FresnelIsActive
        {
            get { return GetUserMaterialProperty<bool>("FresnelIsActive"); }
            set
            {
                SetUserMaterialProperty("FresnelIsActive", value);
            }
        }

        /// <summary>
        /// The three Fresnel values are packed in one Float3 entry as (min, max, exponent). Each
        /// setter rebuilds the whole vector from the new value and the other two current ones, so a
        /// write keeps its neighbours. Example: stored (0.1, 0.9, 5) with FresnelMin = 0.2 stores
        /// (0.2, 0.9, 5).
        /// </summary>
        public float FresnelMin
        {
            get { return GetUserMaterialProperty<Float3>("FresnelParameters").x; }
            set
            {
                SetUserMaterialProperty("FresnelParameters", new Float3(value, FresnelMax, FresnelExp));
            }
        }

        public float FresnelMax
        {
            get { return GetUserMaterialProperty<Float3>("FresnelParameters").y; }
            set
            {
                SetUserMaterialProperty("FresnelParameters", new Float3(FresnelMin, value, FresnelExp));
            }
        }

        /// <summary>
        /// Read-only: the exponent changes only when the whole FresnelParameters entry is written.
        /// </summary>
        public float FresnelExp
        {
            get { return GetUserMaterialProperty<Float3>("FresnelParameters").z; }
        }

        public bool TransparencyIsActive
        {
            get { return GetUserMaterialProperty<bool>("TransparencyIsActive"); }
            set
            {
                SetUserMaterialProperty("TransparencyIsActive", value);
            }
        }

        public bool TransparencySingleSided
        {
            get { return !GetUserMaterialProperty<bool>("TransparencySingleSided"); }
            set
            {
                SetUserMaterialProperty("TransparencySingleSided", !value);
            }
        }

        /// <summary>
        /// Stored and shown unscaled.
        /// </summary>
        public float TransparencySurfaceThickness
        {
            get { return GetUserMaterialProperty<float>("TransparencySurfaceThickness"); }
            set
            {
                SetUserMaterialFloatProperty("TransparencySurfaceThickness", value);
            }
        }

        public float TransparencyAbsorptionDistance
        {
            get { return GetUserMaterialProperty<float>("TransparencyAbsorptionDistance"); }
            set
            {
                SetUserMaterialFloatProperty("TransparencyAbsorptionDistance", value);
            }
        }

        public bool AnisotropyIsActive
        {
            get { return GetUserMaterialProperty<bool>("AnisotropyIsActive"); }
            set
            {
                SetUserMaterialProperty("AnisotropyIsActive", value);
            }
        }

        public float AnisotropyLook2
        {
            get { return GetUserMaterialProperty<float>("Anisotropy"); }
            set
            {
                SetUserMaterialFloatProperty("Anisotropy", value);
            }
        }

        /// <summary>
        /// Stored in degrees already, unlike AnisotropicRotation, which converts from radians.
        /// </summary>
        public float AnisotropyRotationLook2
        {
            get { return GetUserMaterialProperty<float>("AnisotropyRotationDegrees"); }
            set
            {
                SetUserMaterialFloatProperty("AnisotropyRotationDegrees", value);
            }
        }

        /// <summary>
        /// Read-only; this class never writes the Mdl entries.
        /// </summary>
        public string MdlFilePath
        {
            get { return GetUserMaterialProperty<string>("MdlFilePath"); }
        }

        public string MdlFileName
        {
            get { return GetUserMaterialProperty<string>("MdlFileName"); }
        }

        /// <summary>
        /// No setter, so the property itself cannot be reassigned from here.
        /// </summary>
        public List<string> Items
        {
            get { return GetUserMaterialProperty<List<string>>("Items"); }
        }

        public object ControlContent
        {
            get { return GetUserMaterialProperty<object>("ControlContent"); }
        }

        /// <summary>
        /// The PBR values are stored and shown unscaled, unlike the percentage-mapped properties
        /// above.
        /// </summary>
        public float PbrRoughness
        {
            get { return GetUserMaterialProperty<float>("PbrRoughness"); }
            set
            {
                SetUserMaterialFloatProperty("PbrRoughness", value);
            }
        }

        public float PbrGlossiness
        {
            get { return GetUserMaterialProperty<float>("PbrGlossiness"); }
            set
            {
                SetUserMaterialFloatProperty("PbrGlossiness", value);
            }
        }

        public float PbrMetallic
        {
            get { return GetUserMaterialProperty<float>("PbrMetallic"); }
            set
            {
                SetUserMaterialFloatProperty("PbrMetallic", value);
            }
        }

        /// <summary>
        /// Notifies under its own name after the temporary color write.
        /// </summary>
        public Color PbrSpecularColor
        {
            get { return GetUserMaterialProperty<Color3F>("PbrSpecularColor").ToMediaColor(); }
            set
            {
                TemporarilySetUserMaterialProperty("PbrSpecularColor", value.ToColor3F());
                RaisePropertyChanged("PbrSpecularColor");
            }
        }

        public float PbrTransparency
        {
            get { return GetUserMaterialProperty<float>("PbrTransparency"); }
            set
            {
                SetUserMaterialFloatProperty("PbrTransparency", value);
            }
        }

        public float PbrClearcoatAmount
        {
            get { return GetUserMaterialProperty<float>("PbrClearcoatAmount"); }
            set
            {
                SetUserMaterialFloatProperty("PbrClearcoatAmount", value);
            }
        }

        public float PbrClearcoatRoughness
        {
            get { return GetUserMaterialProperty<float>("PbrClearcoatRoughness"); }
            set
            {
                SetUserMaterialFloatProperty("PbrClearcoatRoughness", value);
            }
        }

        public bool PbrTwoSidedRendering
        {
            get { return GetUserMaterialProperty<bool>("PbrTwoSidedRendering"); }
            set
            {
                SetUserMaterialProperty("PbrTwoSidedRendering", value);
            }
        }

        /// <summary>
        /// Switching the workflow also reconfigures three texture operation sets, so that only the
        /// texture matching the chosen workflow has texturing enabled.
        /// </summary>
        public PbrMaterial.WorkflowEnum Workflow
        {
            get { return GetUserMaterialProperty<PbrMaterial.WorkflowEnum>("Workflow"); }
            set
            {
                // The workflow entry is written before, and outside, the composite command that
                // follows.
                SetUserMaterialProperty("Workflow", value);

                // Clones are edited so that the changer receives new objects instead of the
                // instances DataModel currently holds.
                TextureOperations roughnessTxOperations = (TextureOperations)DataModel.RoughnessTextureOperations.Clone();
                TextureOperations metallicTxOperations = (TextureOperations)DataModel.MetallicTextureOperations.Clone();
                TextureOperations specularTxOperations = (TextureOperations)DataModel.SpecularTextureOperations.Clone();

                // Roughness texture inversion is turned off for MetallicRoughness and on for any
                // other workflow.
                roughnessTxOperations.EnableInversion = !value.Equals(PbrMaterial.WorkflowEnum.MetallicRoughness);

                // Groups the texture changes into one composite command; the using block disposes
                // it on exit, even if a change throws.
                using(changer.BeginCompositeCommand())
                {
                    // Any value other than MetallicRoughness takes the specular branch.
                    if (value == PbrMaterial.WorkflowEnum.MetallicRoughness)
                    {
                        //metallic
                        metallicTxOperations.EnableTexturing = true;
                        specularTxOperations.EnableTexturing = false;
                        changer.ChangeProperty(DataModel, "MetallicTextureOperations", metallicTxOperations);
                        changer.ChangeProperty(DataModel, "SpecularTextureOperations", specularTxOperations);
                    }
                    else
                    {
                        //specular/glossiness
                        metallicTxOperations.EnableTexturing = false;
                        specularTxOperations.EnableTexturing = true;
                        changer.ChangeProperty(DataModel, "MetallicTextureOperations", metallicTxOperations);
                        changer.ChangeProperty(DataModel, "SpecularTextureOperations", specularTxOperations);
                    }

                    // The roughness change is submitted in both cases, after the metallic and
                    // specular changes.
                    changer.ChangeProperty(DataModel, "RoughnessTextureOperations", roughnessTxOperations);
                }
            }
        }

        public float PbrIor
        {
            get { return GetUserMaterialProperty<float>("PbrIor"); }
            set
            {
                SetUserMaterialFloatProperty("PbrIor", value);
            }
        }

        /// <summary>
        /// Exposed as a Color3F with no media color conversion, and written through
        /// SetUserMaterialProperty rather than the temporary color path.
        /// </summary>
        public Color3F PbrTransparencyColor
        {
            get { return GetUserMaterialProperty<Color3F>("PbrTransparencyColor"); }
            set
            {
                SetUserMaterialProperty("PbrTransparencyColor", value);
            }
        }

        public float PbrColorDensity
        {
            get { return GetUserMaterialProperty<float>("PbrColorDensity"); }
            set
            {
                SetUserMaterialFloatProperty("PbrColorDensity", value);
            }
        }

        /// <summary>
        /// Unlike Intensity, this has no clamping, no 1.0 substitution and no maximum tracking.
        /// </summary>
        public float PbrIntensity
        {
            get { return GetUserMaterialProperty<float>("PbrIntensity"); }
            set
            {
                SetUserMaterialFloatProperty("PbrIntensity", value);
            }
        }
    }
}
