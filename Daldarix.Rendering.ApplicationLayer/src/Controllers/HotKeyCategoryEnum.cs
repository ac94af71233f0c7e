/*
 * Lists the categories used to group hotkeys. Each member's Description holds a resource key
 * rather than display text. The TypeConverter attribute ties the enum to EnumLocalizedConverter.
 * The values are implicit, starting from All as zero, so inserting a member shifts the numbers of
 * every member after it.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Rendering.ApplicationLayer.Controllers;

[Obfuscation(Exclude = true)]
[TypeConverter(typeof(EnumLocalizedConverter))]
public enum HotKeyCategoryEnum
{
    /// <summary>
    /// All and Physics take their keys from CommonResource. Every other member uses
    /// HotkeyKeyCommandResource.
    /// </summary>
    [Description("CommonResources.CommonResource.C_All")]
    All,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_General")]
    General,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Edit")]
    Edit,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Mode")]
    Mode,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Display")]
    Display,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Presentation")]
    Presentation,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Manipulation")]
    Manipulation,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Selection")]
    Selection,
    /// <summary>
    /// The member is named Scenes, while its resource key ends in HotkeyCategory_Scene.
    /// </summary>
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Scene")]
    Scenes,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_AppearanceControls")]
    AppearanceControls,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_CameraControls")]
    CameraControls,
    [Description("HotkeyKeyCommandResources.HotkeyKeyCommandResource.HotkeyCategory_Animation")]
    Animation,
    [Description("CommonResources.CommonResource.C_Physics")]
    Physics
}
