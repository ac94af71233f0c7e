/*
 * Holds the editable state of a scene light: its colour and temperature, intensities, spot angles,
 * area-light shape and dimensions, visibility and shadow flags, an optional asset handle and a
 * list of animations. Each property setter stores the value and raises a change notification under
 * the property's own name. None of them compares the new value with the old one, so assigning an
 * unchanged value still notifies. The two intensity setters replace infinities before storing. The
 * animation list feeds the link references, and Clone copies it as a list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Daldarix.Common.Asset.Asset;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Project.Base;

using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
#pragma warning disable 618
    [Obfuscation(Exclude = true)]
#pragma warning restore 618
    public class LightDataModel : AimableDataModel, ILightDataModel, IAssetHandleDataModel
    {
        /// <summary>
        /// Defaults for a new light: a 6500 colour temperature, 0.1 for every area-light dimension,
        /// hidden, with shadows on.
        /// </summary>
        private float colorTemperature = 6500;
        private Float3 lightAttenuation = Float3.ZAxis;
        private float areaLightSize = 0.1f;
        private float areaLightWidth = 0.1f;
        private float areaLightLength = 0.1f;
        private float areaLightLengthCylinder = 0.1f;
        private float areaLightRadiusCylinder = 0.1f;
        private bool visible = false;
        /// <summary>
        /// Has no initializer, so a new light starts with this flag false, the same as the explicit
        /// default for visible.
        /// </summary>
        private bool activeInHypershot;

        /// <summary>
        /// A new light starts white. Its positional intensity is 25 and its directional intensity
        /// is 1. Its spot cone opens from a minimum angle of 0.05 to a maximum of 0.2.
        /// </summary>
        private Color3 color = Color3.White;
        private float positionalIntensity = 25f;
        private float directionalIntensity = 1f;
        private float spotLightMinAngle = 0.05f;
        private float spotLightMaxAngle = 0.2f;
        private bool shadowEnabled = true;

        /// <summary>
        /// Has no initializer, so a new light starts at the enum's zero value, while the area shape
        /// starts as Rectangle.
        /// </summary>
        private LightTypes lightType;
        private AreaLightShapes areaLightShape = AreaLightShapes.Rectangle;

        /// <summary>
        /// Backs AssetHandle. A null handle makes IesProfileAssetHandlePath return an empty string
        /// instead of reading a URI.
        /// </summary>
        private IAssetHandle _assetHandle;
        public IAssetHandle AssetHandle
        {
            get { return _assetHandle; }
            set
            {
                _assetHandle = value;
                RaiseThisPropertyChanged("AssetHandle");
            }
        }

        public string IesProfileAssetHandlePath
        {
            // Throws if a handle is set that is not an IesProfileAssetHandle, because the as-cast
            // then yields null.
            get { return AssetHandle == null ? string.Empty : (AssetHandle as IesProfileAssetHandle).Uri.LocalPath; }
        }

        /// <summary>
        /// Stored exactly as given. No range is enforced here, so zero or negative temperatures are
        /// kept.
        /// </summary>
        public float ColorTemperature
        {
            get { return colorTemperature; }
            set
            {
                colorTemperature = value;
                RaiseThisPropertyChanged("ColorTemperature");
            }
        }

        public Float3 LightAttenuation
        {
            get { return lightAttenuation; }
            set
            {
                lightAttenuation = value;
                RaiseThisPropertyChanged("LightAttenuation");
            }
        }

        /// <summary>
        /// AreaLightSize, AreaLightWidth and AreaLightLength are separate fields with separate
        /// notifications, so changing one never updates the others.
        /// </summary>
        public float AreaLightSize
        {
            get { return areaLightSize; }
            set
            {
                areaLightSize = value;
                RaiseThisPropertyChanged("AreaLightSize");
            }
        }

        public float AreaLightWidth
        {
            get { return areaLightWidth; }
            set
            {
                areaLightWidth = value;
                RaiseThisPropertyChanged("AreaLightWidth");
            }
        }

        public float AreaLightLength
        {
            get { return areaLightLength; }
            set
            {
                areaLightLength = value;
                RaiseThisPropertyChanged("AreaLightLength");
            }
        }

        /// <summary>
        /// The cylinder shape keeps its own length and radius, separate from the rectangular width
        /// and length.
        /// </summary>
        public float AreaLightLengthCylinder         // for Area Cylinder Light
        {
            get { return areaLightLengthCylinder; }
            set
            {
                areaLightLengthCylinder = value;
                RaiseThisPropertyChanged("AreaLightLengthCylinder");
            }
        }

        public float AreaLightRadiusCylinder         // for Area Cylinder Light
        {
            get { return areaLightRadiusCylinder; }
            set
            {
                areaLightRadiusCylinder = value;
                RaiseThisPropertyChanged("AreaLightRadiusCylinder");
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                RaiseThisPropertyChanged("Visible");
            }
        }

        public bool ActiveInHypershot
        {
            get { return activeInHypershot; }
            set
            {
                activeInHypershot = value;
                RaiseThisPropertyChanged("ActiveInHypershot");
            }
        }

        public Color3 Color
        {
            get { return color; }
            set
            {
                color = value;
                RaiseThisPropertyChanged("Color");
            }
        }

        public float PositionalIntensity
        {
            get { return positionalIntensity; }
            set
            {
                // Infinity of either sign is stored as Single.MaxValue, so a negative infinity
                // becomes positive; NaN is stored as given.
                positionalIntensity = float.IsInfinity(value) ? Single.MaxValue : value;
                // The notification fires after the replacement is stored. For example, after
                // assigning float.NegativeInfinity, handlers that read PositionalIntensity see
                // Single.MaxValue, about 3.4e38.
                RaiseThisPropertyChanged("PositionalIntensity");
            }
        }

        public float DirectionalIntensity
        {
            get { return directionalIntensity; }
            set
            {
                // Same clamping as PositionalIntensity.
                directionalIntensity = float.IsInfinity(value) ? Single.MaxValue : value;
                RaiseThisPropertyChanged("DirectionalIntensity");
            }
        }

        public float SpotLightMinAngle
        {
            get { return spotLightMinAngle; }
            set
            {
                spotLightMinAngle = value;
                RaiseThisPropertyChanged("SpotLightMinAngle");
            }
        }

        /// <summary>
        /// Each spot angle setter stores its value on its own, and neither reads the other angle.
        /// </summary>
        public float SpotLightMaxAngle
        {
            get { return spotLightMaxAngle; }
            set
            {
                spotLightMaxAngle = value;
                RaiseThisPropertyChanged("SpotLightMaxAngle");
            }
        }

        public bool ShadowEnabled
        {
            get { return shadowEnabled; }
            set
            {
                shadowEnabled = value;
                RaiseThisPropertyChanged("ShadowEnabled");
            }
        }

        /// <summary>
        /// Changing the light type leaves every type-specific field untouched. The spot angles and
        /// area dimensions keep their values across type switches.
        /// </summary>
        public LightTypes LightType
        {
            get { return lightType; }
            set
            {
                lightType = value;
                RaiseThisPropertyChanged("LightType");
            }
        }

        public AreaLightShapes AreaLightShape
        {
            get { return areaLightShape; }
            set
            {
                areaLightShape = value;
                RaiseThisPropertyChanged("AreaLightShape");
            }
        }

        /// <summary>
        /// Kept as a concrete list field so that AddAnimation, RemoveAnimation and Clone can change
        /// or replace it. Animations exposes the same instance only as an observable enumerable.
        /// </summary>
        private ObservableList<IAnimationDataModel> animations = new ObservableList<IAnimationDataModel>();
        public IObservableEnumerable<IAnimationDataModel> Animations { get { return animations; } }

        /// <summary>
        /// Lights can be moved and rotated but not scaled.
        /// </summary>
        public LightDataModel()
        {
            IsMovable = true;
            IsRotatable = true;
            IsScalable = false;
        }

        /// <summary>
        /// The animation is added as passed, with no null or duplicate check here. LinkReferences
        /// later skips null entries.
        /// </summary>
        public void AddAnimation(IAnimationDataModel animation)
        {
            animations.Add(animation);
        }

        /// <summary>
        /// Passes the instance straight to the list's Remove, so removal depends on the list's own
        /// matching of that instance.
        /// </summary>
        public void RemoveAnimation(IAnimationDataModel animation)
        {
            animations.Remove(animation);
        }

        /// <summary>
        /// Yields the base references first, then every non-null animation.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            // Because this is an iterator, nothing is read when the property is fetched. The base
            // references and the animation list are read only as the caller enumerates.
            get
            {
                foreach (var linkRef in base.LinkReferences)
                {
                    yield return linkRef;
                }
                // Goes through the public Animations view, which returns the same list as the
                // animations field.
                foreach (var animation in Animations)
                {
                    if (animation != null) yield return animation;
                }
            }
        }


        /// <summary>
        /// The animation list is cloned so that adding to or removing from the clone does not
        /// affect this light; the animations inside the list are not cloned here.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            // The cast expects base.Clone to return an object whose runtime type is
            // LightDataModel. Every other field then comes from that base copy.
            var result = (LightDataModel) base.Clone(replaceGuid);
            // Replacing the field gives the clone a list object of its own. After this,
            // AddAnimation and RemoveAnimation on either light change only that light's list.
            result.animations = (ObservableList<IAnimationDataModel>) animations.Clone();
            return result;
        }
    }
}
