/*
 * Holds text overlays in two observable collections, one placed at 2D points and one at 3D
 * positions. It also declares the render-layer and interactivity-acceleration enums, both shown
 * through a localized type converter.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Framework
{
    [Obfuscation(Exclude = true)]
    public interface ITextOverlayData
    {        
        ObservableCollection<TextOverlayDatum2D> Texts2D { get; }
        ObservableCollection<TextOverlayDatum3D> Texts3D { get; }

        /// <summary>
        /// Texts are keyed by textId; this Point overload places 2D text and the Float3 overload 3D
        /// text, and frames defaults to 1 when omitted.
        /// </summary>
        void SetText(string textId, Point at, Color4 color, string text, int frames = 1);
        void SetText(string textId, Float3 at, Color4 color, string text, int frames = 1);
        void RemoveText(string textId);        
        void FrameDrawn();
    }
        
    /// <summary>
    /// Flags enum in which each layer from Beauty to Toon is its own bit (0x0001 to 0x2000), so
    /// layers combine; for example, Beauty | Depth | Normal = 0x0001 + 0x0004 + 0x0008 = 0x000D.
    /// The TypeConverter attribute routes conversion through EnumLocalizedConverter, and each
    /// member carries a Description string.
    /// </summary>
    [Flags]
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof (EnumLocalizedConverter))]
    public enum RenderLayers
    {        
        [Description("CommonResources.CommonResource.C_None")]
        None = 0x0000,
        
        [Description("EnumResources.EnumResource.RenderLayers_Beauty")]
        Beauty = 0x0001,
        
        [Description("EnumResources.EnumResource.RenderLayers_Alpha")]
        Alpha = 0x0002,
        
        [Description("EnumResources.EnumResource.RenderLayers_Depth")]
        Depth = 0x0004,
        
        [Description("EnumResources.EnumResource.RenderLayers_Normal")]
        Normal = 0x0008,
        
        [Description("EnumResources.EnumResource.RenderLayers_Uvw")]
        Uvw = 0x0010,
        
        [Description("EnumResources.EnumResource.RenderLayers_ObjectId")]
        ObjectId = 0x0020,
        
        [Description("EnumResources.EnumResource.RenderLayers_Diffuse")]
        Diffuse = 0x0040,
        
        [Description("EnumResources.EnumResource.RenderLayers_Specular")]
        Specular = 0x0080,
        
        [Description("EnumResources.EnumResource.RenderLayers_Glossy")]
        Glossy = 0x0100,
        
        [Description("EnumResources.EnumResource.RenderLayers_Emission")]
        Emission = 0x0200,
        
        [Description("EnumResources.EnumResource.RenderLayers_Shadow")]
        Shadow = 0x0400,
        
        [Description("EnumResources.EnumResource.RenderLayers_AmbientOcclusion")]
        AmbientOcclusion = 0x0800,

        [Description("EnumResources.EnumResource.RenderLayers_Albedo")]
        Albedo = 0x1000,

        /// <summary>
        /// Toon is the highest bit, 0x2000; NonToon below reuses Beauty's value 0x0001, so at run
        /// time the two names are the same value.
        /// </summary>
        [Description("EnumResources.EnumResource.RenderLayers_Toon")]
        Toon = 0x2000,

        /// <summary>
        /// The beauty pass of a camera without toon shading.
        /// </summary>
        NonToon = Beauty,
    }

    /// <summary>
    /// Members take the implicit values 0, 1 and 2 and, unlike RenderLayers, are not marked as
    /// combinable flags.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum InteractivityAccelerationModes
    {
        [Description("EnumResources.EnumResource.InteractivityAccelerationModes_None")]
        None,
        [Description("EnumResources.EnumResource.InteractivityAccelerationModes_Blended")]
        Blended,
        [Description("EnumResources.EnumResource.InteractivityAccelerationModes_Downscaled")]
        Downscaled
    }
}
