/*
 * Declares import and export of swatch palettes. Each takes only a file path and returns nothing
 * to report success or failure.
 */
using System.Xml.Schema;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.DataStore;
using System.Windows;
using Daldarix.Common.DataModel.DataStore;
using Daldarix.Common.DataModel.Interfaces;

namespace Daldarix.Common.DataModel.Asset
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface ISwatchPaletteFileOperator
    {
        void ImportSwatchPalette(string swatchPaletteFilePath);

        void ExportSwatchPalette(string swatchPaletteFilePath);
    }
}
