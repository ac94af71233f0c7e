namespace Daldarix.Presentation.BasicControls.Dialogs {
    /// <summary>
    /// The frame rate chosen in the ImageSequenceVideoTextureSetting dialog.
    /// </summary>
    public class ImageSequenceVideoTextureSettingVM {
        public float SelectedFPS { get; set; } = 5f;
    }
}
