/*
 * Loads and saves the user's swatch palettes as one XML file, serialized as a List<SwatchPalette>,
 * in the product's user data folder. When no file exists yet, the first read deserializes the
 * default palettes embedded in the assembly and writes them to that file, so later reads use the
 * file. Saving replaces the whole file with the given palettes.
 */
using System.IO;
using System.Reflection;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Daldarix.Presentation.BasicControls.ColorControls
{
    public class ColorSwatchPaletteDataProvider
    {
        /// <summary>
        /// Built once and shared because constructing an XmlSerializer is costly; the user file and
        /// the embedded defaults both use this List&lt;SwatchPalette&gt; shape.
        /// </summary>
        private static readonly XmlSerializer SwatchPaletteListSerializer = new XmlSerializer(typeof(List<SwatchPalette>));

        private static ILog _log = LogManager.GetLogger();

        private const string SWATCH_PALETTE_FILE_NAME = "SwatchPalettes.xml";
        private readonly string _colorSwatchPaletteXmlPath;

        public ColorSwatchPaletteDataProvider(IUserApplicationDataFolders userApplicationDataFolders)
        {
            _colorSwatchPaletteXmlPath = Path.Combine(userApplicationDataFolders.ProductFolder, SWATCH_PALETTE_FILE_NAME);
        }

        public IEnumerable<SwatchPalette> GetSwatchPalettes()
        {
            List<SwatchPalette> result;
            if (File.Exists(_colorSwatchPaletteXmlPath))
            {
                using (FileStream stream = File.OpenRead(_colorSwatchPaletteXmlPath))
                {
                    // Exceptions from opening or deserializing the file are not caught here and
                    // reach the caller.
                    result = SwatchPaletteListSerializer.Deserialize(stream) as List<SwatchPalette>;
                }
            }
            else
            {
                result = LoadDefaultSwatchPalettes().ToList();
                SaveSwatchPalettes(result);
            }

            return result ?? new List<SwatchPalette>();
        }

        public void SaveSwatchPalettes(IEnumerable<SwatchPalette> palettes)
        {
            try
            {
                // Copies the sequence into a List because the serializer is typed for
                // List<SwatchPalette>.
                List<SwatchPalette> palettesList = new List<SwatchPalette>(palettes);
                // File.Create overwrites any existing file; any failure is logged and swallowed,
                // so callers get no signal that the save failed.
                using (FileStream stream = File.Create(_colorSwatchPaletteXmlPath))
                {
                    SwatchPaletteListSerializer.Serialize(stream, palettesList);
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("Unable to save swatch palettes", ex);
            }
        }

        private IEnumerable<SwatchPalette> LoadDefaultSwatchPalettes()
        {
            List<SwatchPalette> result = new List<SwatchPalette>();
            Assembly assembly = Assembly.GetExecutingAssembly();
            string defaultListFileAddress = "Daldarix.Presentation.BasicControls.Resources.SwatchPalettes.xml";
            try
            {
                using (Stream resourceStream = assembly.GetManifestResourceStream(defaultListFileAddress))
                {
                    using (StreamReader streamReader = new StreamReader(resourceStream))
                    {
                        result = SwatchPaletteListSerializer.Deserialize(resourceStream) as List<SwatchPalette>;
                    }

                }
            }
            catch (Exception)
            {
                // Any failure while reading the embedded defaults leaves an empty list.
                result.Clear();
            }

            return result;
        }
    }
}
