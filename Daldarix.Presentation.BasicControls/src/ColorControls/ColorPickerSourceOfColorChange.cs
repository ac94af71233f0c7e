namespace Daldarix.Presentation.BasicControls.ColorControls
{
    /// <summary>
    /// Which set of values started the color change under way, so the picker does not write back
    /// into the values being edited; Done when no change is under way.
    /// </summary>
    public enum ColorPickerSourceOfColorChange
    {
        Done,
        NewColor,
        HsvChange,
        RgbChange,
        CmykChange
    }
}
