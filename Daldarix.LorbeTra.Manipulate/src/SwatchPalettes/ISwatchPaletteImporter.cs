/*
 * Imports a SwatchPalette from a file path; FileExtension names the file type an importer handles.
 */
#region

using Daldarix.Presentation.BasicControls.ColorControls;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.SwatchPalettes
{
    public interface ISwatchPaletteImporter
    {
        string FileExtension { get; }
        SwatchPalette ImportColors(string swatchPaletteFilePath);
    }
}
