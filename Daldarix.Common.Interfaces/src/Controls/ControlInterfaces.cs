/*
 * Defines event-only contracts for UI controls, so code can subscribe to them without knowing the
 * concrete control classes. IEditableControl supplies Enabled and Visible, and each control
 * interface adds its own change events on top of it. IUserEdit adds events that bracket
 * user-driven edits; the slider and color controls use it.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Controls
{
    [Obfuscation(Exclude = true)]
    public interface IViewChange
    {
        event EventHandler ViewChanged;
        /// <summary>
        /// ViewChanged is the notification paired with changes to this value.
        /// </summary>
        PaletteViews View { get; set; }
    }

    /// <summary>
    /// Lets a listener bracket an interactive edit, so it can group the ValueChanged events raised
    /// between UserEditStarted and UserEditCompleted.
    /// </summary>
    public interface IUserEdit
    {
        /// <summary>
        /// Raised when a control starts editing via user interaction
        /// </summary>
        event EventHandler UserEditStarted;

        /// <summary>
        /// Raised when a control stops editing via user interaction
        /// </summary>
        event EventHandler UserEditCompleted;
    }

    /// <summary>
    /// Shared base of all twelve control interfaces that follow; none of them adds a property, only
    /// events.
    /// </summary>
    public interface IEditableControl
    {
        bool Enabled { get; set; }
        bool Visible { get; set; }
    }

    public interface IButtonControl : IEditableControl
    {
        event EventHandler Click;
    }

    public interface ICheckBoxControl : IEditableControl
    {
        event EventHandler CheckedChanged;
    }

    public interface IComboBoxControlBase : IEditableControl
    {
        event EventHandler SelectedIndexChanged;
    }

    public interface IFloat3Control : IEditableControl
    {
        event EventHandler ValueChanged;
    }

    /// <summary>
    /// Besides Click, exposes GuidChanged as a separate notification.
    /// </summary>
    public interface INodeThumbnailControl : IEditableControl
    {
        event EventHandler Click;
        event EventHandler GuidChanged;
    }


    public interface INumericTextBoxControl : IEditableControl
    {
        event EventHandler Validated;
    }

    public interface IRadioButtonControl : IEditableControl
    {
        event EventHandler CheckedChanged;
    }

    /// <summary>
    /// Combines IUserEdit with IEditableControl, so it carries edit-start and edit-complete events
    /// in addition to ValueChanged; ISliderAndTextExpControl, ISliderControl and IColorControl
    /// follow the same pattern.
    /// </summary>
    public interface ISliderAndTextControl : IUserEdit, IEditableControl
    {
        event EventHandler ValueChanged;
    }

    public interface ISliderAndTextExpControl : IUserEdit, IEditableControl
    {
        event EventHandler ValueChanged;
    }

    public interface ISliderControl : IUserEdit, IEditableControl
    {
        event EventHandler ValueChanged;
    }

    /// <summary>
    /// Offers EnterPressed in addition to Validated, which is the only event INumericTextBoxControl
    /// exposes.
    /// </summary>
    public interface ITextBoxControl : IEditableControl
    {
        event EventHandler Validated;
        event EventHandler EnterPressed;
    }

    public interface IColorControl : IUserEdit, IEditableControl
    {
        event EventHandler Click;
        event EventHandler ColorChanged;
    }

    /// <summary>
    /// Explicit values 0 to 5 keep each view's integer fixed even if the members are reordered.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum PaletteViews
    {
        LargeIcon = 0,
        MediumIcon = 1,
        SmallIcon = 2,
        List = 3,
        Details = 4,
        Tile = 5,
    }
    /// <summary>
    /// Minimal item shape: a settable Name and a Locked flag.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ISmartComboBoxItem
    {
        string Name { get; set; }
        bool Locked { get; set; }
    }
}
