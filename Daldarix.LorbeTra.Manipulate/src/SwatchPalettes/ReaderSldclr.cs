/*
 * Builds a swatch palette from an XML color swatch file. Each element tagged Color adds one
 * swatch, made from its RGB attribute by Swatch.FromHexColorString and named from its NAME
 * attribute when that is present. Swatches are added in document order to a new palette named
 * after the file name without its extension.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Daldarix.Presentation.BasicControls.ColorControls;

namespace Daldarix.LorbeTra.Manipulate.SwatchPalettes;

public class ReaderSldclr : ISwatchPaletteImporter
{
    public string FileExtension { get; } = ".sldclr";

    public SwatchPalette ImportColors(string swatchPaletteFilePath)
    {
        IEnumerable<Swatch> parsedColorSwatches = ParseXmlSolidWorksColorSwatchFile(swatchPaletteFilePath);
        var importedPalette = new SwatchPalette(true)
        {
            Name = Path.GetFileNameWithoutExtension(swatchPaletteFilePath)
        };
        foreach (Swatch parsedColor in parsedColorSwatches)
        {
            importedPalette.AddSwatchToPallet(parsedColor);
        }
        return importedPalette;
    }

    private IEnumerable<Swatch> ParseXmlSolidWorksColorSwatchFile(string swatchPaletteFilePath)
    {
        var sldSwatches = new List<Swatch>();
        using (File.OpenRead(swatchPaletteFilePath))
        {
            var solidWorksSwatchDoc = new XmlDocument();
            // With no resolver, external DTDs and entities that the file refers to are not fetched
            // while it loads.
            solidWorksSwatchDoc.XmlResolver = null;
            solidWorksSwatchDoc.Load(swatchPaletteFilePath);
            // Color elements are gathered at any depth and in document order.
            XmlNodeList nodesColorSwatchColors = solidWorksSwatchDoc.GetElementsByTagName("Color");
            foreach (XmlNode rgbNode in nodesColorSwatchColors)
            {
                string rgbValue = rgbNode?.Attributes?.GetNamedItem("RGB")?.Value;
                string colorName = rgbNode?.Attributes?.GetNamedItem("NAME")?.Value;
                // An element without an RGB attribute is skipped. Without NAME, the swatch keeps
                // whatever name FromHexColorString gave it.
                if (rgbValue != null)
                {
                    Swatch tempSldSwatch = Swatch.FromHexColorString(rgbValue);
                    if (colorName != null)
                    {
                        tempSldSwatch.Name = colorName;
                    }
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }

        return sldSwatches;
    }
}
