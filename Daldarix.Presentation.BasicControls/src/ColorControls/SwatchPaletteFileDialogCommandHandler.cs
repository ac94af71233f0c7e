/*
 * Runs the file dialogs for importing and exporting a swatch palette and passes the chosen path to
 * ISwatchPaletteFileOperator, which does the file work. Both dialogs come from IFileDialogManager
 * and are shown owned by its Win32Window. After a confirmed choice, each dialog's InitialDirectory
 * is set to the chosen file's folder so the next use opens there.
 */
using System.IO;
using System.Windows.Forms;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.Interfaces.System;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
    [Obfuscation(Exclude = true)]
    public class SwatchPaletteFileDialogCommandHandler
    {
        private readonly IFileDialogManager _fileDialogManager;
        private readonly ISwatchPaletteFileOperator _swatchPaletteFileOperator;

        public SwatchPaletteFileDialogCommandHandler(IFileDialogManager fileDialogManager, ISwatchPaletteFileOperator swatchPaletteFileOperator)
        {
            _fileDialogManager = fileDialogManager;
            _swatchPaletteFileOperator = swatchPaletteFileOperator;
        }


        public void ExecuteImportSwatchPalette()
        {
            if (_fileDialogManager.OpenSwatchPaletteFileDialog.ShowDialog(_fileDialogManager.Win32Window) != DialogResult.OK)
                return;

            // Cancel, or a confirmed dialog with no file, ends the import without calling the file
            // operator; when several files are selected, only the first is imported.
            if (_fileDialogManager.OpenSwatchPaletteFileDialog.FileNames.Length == 0)
                return;

            string importedPaletteFile = _fileDialogManager.OpenSwatchPaletteFileDialog.FileNames[0];
            string directory = Path.GetDirectoryName(importedPaletteFile);
            _fileDialogManager.OpenSwatchPaletteFileDialog.InitialDirectory = directory;

            _swatchPaletteFileOperator.ImportSwatchPalette(importedPaletteFile);
        }

        public void ExecuteExportSwatchPalette(SwatchPalette selectedSwatchPalette)
        {
            // Without a selected palette, no dialog is shown.
            if (selectedSwatchPalette == null)
            {
                return;
            }

            var saveFileDialog = _fileDialogManager.ExportSwatchPaletteFileDialog;

            // Pre-fills the suggested file name as the palette name with the .sldclr extension.
            saveFileDialog.FileName = selectedSwatchPalette.Name + ".sldclr";

            if (saveFileDialog.ShowDialog(_fileDialogManager.Win32Window) != DialogResult.OK)
            {
                return;
            }

            var fileName = saveFileDialog.FileName;
            saveFileDialog.InitialDirectory = Path.GetDirectoryName(fileName);

            _swatchPaletteFileOperator.ExportSwatchPalette(fileName);
        }
    }
}
