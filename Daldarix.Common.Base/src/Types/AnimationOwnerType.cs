/*
 * Enumerates the kinds of object an animation can belong to. Pattern is fixed at 0 and each later
 * member is one higher, so CameraSequence is 12 and Project is 18.
 */
namespace Daldarix.Common.Base.Types
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Enumeration for animation owners
    /// </summary>
    public enum AnimationOwnerType
    {
        /// <summary>
        /// Pattern's Description string has a different prefix from the strings on the following
        /// members.
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.NP_Pattern")]
        Pattern = 0,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Model")]
        Model,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Group")]
        Group,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Part")]
        Part,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Appearance")]
        Appearance,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Decal")]
        Decal,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Environment")]
        Environment,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Sunlight")]
        Sunlight,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Light")]
        Light,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Camera")]
        Camera,

        [Description("EnumResources.EnumResource.AnimationOwnerType_CutPlane")]
        CutPlane,

        [Description("EnumResources.EnumResource.AnimationOwnerType_Grouped")]
        Grouped,

        [Description("EnumResources.EnumResource.AnimationOwnerType_CameraSequence")]
        CameraSequence,

        /// <summary>
        /// Invalid and every member after it carry no Description attribute, so a lookup of that
        /// attribute finds none for them. Inserting a member anywhere above renumbers all later
        /// values; for example, Invalid would move from 13 to 14.
        /// </summary>
        Invalid,

        PartInstance,

        Material,

        PhysicalSky,

        Studio,

        Project
    }
}
