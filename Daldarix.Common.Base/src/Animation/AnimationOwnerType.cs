/*
 * Names the kinds of object that can own an animation. Only Pattern has an explicit value, so the
 * rest count up from 0 in declaration order: Model is 1, Camera is 9 and CutPlane is 10. Inserting
 * or reordering members shifts every later value.
 */
using System.ComponentModel;

namespace Daldarix.Common.Base.Animation
{
    public enum AnimationOwnerType
    {
        /// <summary>
        /// Pattern takes its description key from the node-properties resource set, while every
        /// other described member uses the enum resource set.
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
        /// Invalid has no Description and takes the next value, 13, after CameraSequence. It is not
        /// set to -1.
        /// </summary>
        Invalid
    }
}
