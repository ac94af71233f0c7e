namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using Daldarix.Common.Asset.Asset;
    using Daldarix.Common.Base.Collections;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Base.Types.MetaData;
    using Daldarix.Common.Project.Base;

    [Serializable]
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class LightNode : AimableNode
    {
        /// <summary>
        /// These two behave exactly the same way as in the TransformNode
        /// </summary>
        Guid parentTransformGuid = System.Guid.Empty;
        /// <summary>
        /// Both parent guids start as Guid.Empty, meaning no parent transform.
        /// </summary>
        Guid aimParentTransformGuid = System.Guid.Empty;

        #region Properties and Methods

        [Category("Appearance")]
        [Animatable]
        public Color3 Color { get; set; }

        [Category("Appearance")]
        [Label("Color Temp")]
        [Animatable]
        public float ColorTemperature { get; set; }
        
        [Category("Appearance")]
        [Animatable]
        public float DirectionalIntensity { get; set; }

        [Category("Appearance")]
        [Animatable]
        public float PositionalIntensity { get; set; }

        /// <summary>
        /// Derived from other properties, so it is not serialized. It is the white point for
        /// ColorTemperature times Color times one intensity. Directional lights use
        /// DirectionalIntensity; every other type uses PositionalIntensity. With the defaults,
        /// switching a light from directional to another type multiplies the result by 900 instead
        /// of 1.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public Color3F OverallLightIntensity =>
                ColorWhitePoints.CalculateWhitePointForColorTemperature(ColorTemperature) *
                new Color3F(Color) * (LightType == LightTypes.Directional ? DirectionalIntensity : PositionalIntensity);

        /// <summary>
        /// A vector describing how the light intensity decreases when a point moves away from the light
        /// </summary>
        public Float3 LightAttenuation { get; set; }

        /// <summary>
        /// Should this light cast a shadow.
        /// </summary>
        [Category("Appearance")]
        public bool ShadowEnabled { get; set; }

        /// <summary>
        /// Type of the light - Directional/Area/ or Positional lights.
        /// </summary>
        public LightTypes LightType { get; set; }

        /// <summary>
        /// The shape of the area light.
        /// </summary>
        public AreaLightShapes AreaLightShape { get; set; }

        /// <summary>
        /// Diameter of the area light that is only applicable in disk and sphere shaped lights.
        /// </summary>
        [Animatable]
        public float AreaLightSize { get; set; }

        /// <summary>
        /// Width of an area light that is only applicable in rectangle shaped lights
        /// </summary>
        [Animatable]
        public float AreaLightWidth { get; set; }

        /// <summary>
        /// Length of an area light that is only applicable in rectangle or cylinder shaped lights
        /// </summary>
        [Animatable]
        public float AreaLightLength { get; set; }

        /// <summary>
        /// Length of an area light that is only applicable in cylinder shaped lights
        /// </summary>
        [Animatable]
        public float AreaLightLengthCylinder { get; set; }

        /// <summary>
        /// Radius of an area light that is only applicable in cylinder shaped lights
        /// </summary>
        [Animatable]
        public float AreaLightRadiusCylinder { get; set; }

        /// <summary>
        /// If set to false, the light will not be used when rendering Hypershot animations.
        /// Can be useful for eg. when one wants to disable a light used for artist tasks,
        /// without actually deleting it.
        /// </summary>
        public bool ActiveInHypershot { get; set; }

        /// <summary>
        /// Min angle of a spotlight
        /// </summary>
        [Animatable]
        public float SpotLightMinAngle { get; set; }

        /// <summary>
        /// Max angle of a spotlight
        /// </summary>
        [Animatable]
        public float SpotLightMaxAngle { get; set; }

        /// <summary>
        /// List used for hyperlinking to an animation node
        /// </summary>
        public GuidList AnimationNodeGuidList { get; set; }

        /// <summary>
        /// Indicates whether the light is visible.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Directional IES-Profile
        /// </summary>
        public IesProfileAssetHandle IESProfile { get; set; }

        /// <summary>
        /// Guid.Empty is left out so a light with no parent reports no parent reference.
        /// </summary>
        public override IList<Guid> GetAllReferencedNodes()
        {
            var childrenGuids = new List<Guid>();
            if (parentTransformGuid != Guid.Empty)
                childrenGuids.Add(parentTransformGuid);
            childrenGuids.AddRange(AnimationNodeGuidList);
            return childrenGuids;
        }

        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            // The two transform guids are checked independently, so both are replaced if both
            // equal oldGuid.
            if (this.parentTransformGuid == oldGuid)
                this.parentTransformGuid = newGuid;
            if (this.aimParentTransformGuid == oldGuid)
                this.aimParentTransformGuid = newGuid;

            // Only the first matching animation entry is replaced; later duplicates keep oldGuid.
            for (int ii = 0; ii < AnimationNodeGuidList.Count; ii++)
            {
                if (AnimationNodeGuidList[ii] == oldGuid)
                {
                    AnimationNodeGuidList[ii] = newGuid;
                    break;
                }
            }
        }

        #endregion

        #region ctor
        /// <summary>
        /// A new light can be moved and rotated but not scaled. It starts directional, invisible,
        /// shadowed and active in Hypershot, with the spotlight minimum angle below the maximum.
        /// </summary>
        public LightNode()
            : base()
        {
            IsMovable        = true;
            IsRotatable      = true;
            IsScalable       = false;
            Color            = Color3.White;            
            ColorTemperature = 6500f;
            PositionalIntensity = 900;
            DirectionalIntensity = 1;
            AreaLightSize    = 0.02f;
            AreaLightWidth   = 0.1f;
            AreaLightLength  = 0.1f;
            AreaLightLengthCylinder = 0.1f;
            AreaLightRadiusCylinder = 0.1f;
            SpotLightMinAngle = 0.05f;
            SpotLightMaxAngle = 0.2f;
            
            // Places the light at (15, 15, 0) looking at the origin.
            Position = Matrix34.LookAt(new Float3(15, 15, 0), new Float3(0, 0, 0));
            Target = Matrix34.Identity;
            InstantaneousVelocity = Float3.Origin;
            InstantaneousRotation = Float3.Origin;
            LightAttenuation = Float3.ZAxis;
            ActiveInHypershot = true;
            ShadowEnabled = true;
            LightType = LightTypes.Directional;
            AreaLightShape = AreaLightShapes.None;
            AnimationNodeGuidList = new GuidList();
            Visible = false;
            IESProfile = null;
        }
        #endregion
    }
}
