namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// The dialog in which the user checks an import's settings; its data context is the import
    /// settings view model, and showing it returns true when the user goes on with the import.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IImportSettingsDialog {
        object DataContext { get; set; }

        bool? ShowDialog();
    }
}
