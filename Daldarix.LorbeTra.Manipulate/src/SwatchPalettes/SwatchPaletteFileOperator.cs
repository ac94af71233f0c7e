/*
 * Picks a swatch palette importer by file extension and writes the selected palette out as color
 * swatch XML. The constructor registers ReaderAco, ReaderSldclr and ReaderSvg under their own
 * FileExtension values, and also maps .css and .html to ReaderSvg. Imported palettes are handed
 * to, and exports are read from, the object returned by
 * ColorPickerControlSharedStateManager.GetExistingInstance().
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Presentation.BasicControls.ColorControls;

namespace Daldarix.LorbeTra.Manipulate.SwatchPalettes;

public class SwatchPaletteFileOperator : ISwatchPaletteFileOperator
{
    private readonly ReaderAco                                    ReaderAco;

    private readonly ReaderSldclr                                 ReaderSldclr;
    private readonly ReaderSvg                                    ReaderSvg;
    /// <summary>
    /// Keys keep the leading dot and use the default case-sensitive string comparer, so .SVG finds
    /// no importer.
    /// </summary>
    private readonly Dictionary<string, ISwatchPaletteImporter>   RegisteredImporters = new();

    public SwatchPaletteFileOperator(
        ReaderAco readerAco,
        ReaderSldclr readerSldclr,
        ReaderSvg readerSvg)
    {
        ReaderAco = readerAco;
        // Dictionary.Add throws ArgumentException if two importers report the same extension, and
        // construction fails.
        RegisterImporter(ReaderAco);
        ReaderSldclr = readerSldclr;
        RegisterImporter(ReaderSldclr);
        ReaderSvg = readerSvg;
        RegisterImporter(ReaderSvg);

        RegisteredImporters.Add(".css", ReaderSvg);
        RegisteredImporters.Add(".html", ReaderSvg);
    }

    private void RegisterImporter(ISwatchPaletteImporter importer)
    {
        RegisteredImporters.Add(importer.FileExtension, importer);
    }

    public void ImportSwatchPalette(string swatchPaletteFilePath)
    {
        string fileExtension = Path.GetExtension(swatchPaletteFilePath);
        // An unknown extension, or a path with none, makes the import do nothing and report
        // nothing.
        if (RegisteredImporters.ContainsKey(fileExtension))
        {
            RegisteredImporters.TryGetValue(fileExtension, out ISwatchPaletteImporter importer);

            if (importer != null)
            {
                SwatchPalette importedPalette = importer.ImportColors(swatchPaletteFilePath);
                ColorPickerControlSharedStateManager.GetExistingInstance().AddImportedPalette(importedPalette);
            }
        }
    }

    public void ExportSwatchPalette(string swatchPaletteFilePath)
    {
        SwatchPalette selectedSwatchPalette = ColorPickerControlSharedStateManager.GetExistingInstance().SelectedSwatchPalette;

        // File.Create replaces any existing file at the path.
        using (FileStream fileStream = File.Create(swatchPaletteFilePath))
        {
            var solidWorksXmlWriter = new XmlTextWriter(fileStream, null);
            solidWorksXmlWriter.Formatting = Formatting.Indented;
            solidWorksXmlWriter.Indentation = 4;
            solidWorksXmlWriter.WriteStartDocument();
            solidWorksXmlWriter.WriteStartElement("ColorSwatch");
            // This declares a default namespace on the root element. ReaderSldclr still finds the
            // Color elements because it matches them by tag name.
            solidWorksXmlWriter.WriteAttributeString("xmlns", null, "http://www.solidworks.com/sldcolorswatch");
            solidWorksXmlWriter.WriteAttributeString("DisplayName", selectedSwatchPalette.Name);
            solidWorksXmlWriter.WriteAttributeString("version", "2009.01");

            foreach (Swatch sldSwatchToWrite in selectedSwatchPalette.Swatches)
            {
                // Dummy swatches are left out. Every other swatch becomes a Color element with the
                // RGB and NAME attributes that ReaderSldclr reads back.
                if (!SwatchPalette.IsDummySwatch(sldSwatchToWrite))
                {
                    solidWorksXmlWriter.WriteStartElement("Color");
                    solidWorksXmlWriter.WriteAttributeString("RGB", Swatch.ColorToHexColorString(sldSwatchToWrite.Color));
                    solidWorksXmlWriter.WriteAttributeString("NAME", sldSwatchToWrite.Name);
                    solidWorksXmlWriter.WriteEndElement();
                }
            }

            solidWorksXmlWriter.WriteEndElement();
            solidWorksXmlWriter.WriteEndDocument();
            solidWorksXmlWriter.Close();
        }
    }
}
