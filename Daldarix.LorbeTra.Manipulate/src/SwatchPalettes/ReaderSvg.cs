/*
 * Builds a swatch palette by scanning the raw text of an SVG, CSS or HTML file with regular
 * expressions rather than parsing its markup. Separate passes run in a fixed order: six-digit hex,
 * three-digit hex, rgb(), rgba(), percentage rgb(), hsl(), hsla(), and then color names after
 * color, fill and stroke. Each pass appends to one shared list. ImportColors names the palette
 * after the file name without its extension and hands the whole list to AddUniqueSwatches. The
 * alpha parts of rgba() and hsla() are not used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Daldarix.Presentation.BasicControls.ColorControls;

namespace Daldarix.LorbeTra.Manipulate.SwatchPalettes;

public class ReaderSvg : ISwatchPaletteImporter
{
    public string FileExtension { get; } = ".svg";

    public SwatchPalette ImportColors(string swatchPaletteFilePath)
    {
        IEnumerable<Swatch> parsedColorSwatches = ParseSVGFile(swatchPaletteFilePath);
        var importedPalette = new SwatchPalette(true)
        {
            Name = Path.GetFileNameWithoutExtension(swatchPaletteFilePath)
        };
        importedPalette.AddUniqueSwatches(parsedColorSwatches);
        return importedPalette;
    }

    private IEnumerable<Swatch> ParseSVGFile(string swatchPaletteFilePath)
    {
        var sldSwatches = new List<Swatch>();
        // ASCII is the fallback decoding, and a byte order mark switches it. Non-ASCII bytes
        // decode to '?', which none of the patterns below needs.
        using var reader = new StreamReader(swatchPaletteFilePath, Encoding.ASCII, true);

        var  rawCSSString = reader.ReadToEnd();

        // #ffffff
        const string pattern = "#[0-9a-fA-F]{6}";
        // Any six hex digits after # match, even inside a longer run, so #abcdef12 gives the
        // swatch for #abcdef. The match keeps its # when passed to FromHexColorString.
        MatchCollection mc = Regex.Matches(rawCSSString, pattern);
        foreach (Match m in mc)
        {
            string mString = m.Value;
            Swatch tempSldSwatch = Swatch.FromHexColorString(mString);
            sldSwatches.Add(tempSldSwatch);
        }
        // #fff
        var arrayTemp = new char[6];
        var tempCharArray = new char[5];
        // The short form needs a semicolon or a quote right after its three digits, so the
        // six-digit colors taken above cannot match again here.
        const string tempPatternB = "#[0-9a-fA-F]{3};|#[0-9a-fA-F]{3}\"|#[0-9a-fA-F]{3}'";
        mc = Regex.Matches(rawCSSString, tempPatternB);
        foreach (Match m in mc)
        {
            // Each digit is doubled and the # is dropped. For example, #fa0; splits into #, f, a,
            // 0 and ;, and becomes ffaa00, without the # that the six-digit pass keeps.
            tempCharArray = m.Value.ToCharArray();
            arrayTemp[0] = tempCharArray[1];
            arrayTemp[1] = tempCharArray[1];
            arrayTemp[2] = tempCharArray[2];
            arrayTemp[3] = tempCharArray[2];
            arrayTemp[4] = tempCharArray[3];
            arrayTemp[5] = tempCharArray[3];
            string mString = new(arrayTemp);
            Swatch tempSldSwatch = Swatch.FromHexColorString(mString);
            sldSwatches.Add(tempSldSwatch);
        }

        // rgb()
        var seperatorA = ",".ToCharArray();
        // cssArray is shared by the rgb() and rgba() passes and is never reset. A part that fails
        // to parse keeps the previous match's value, so rgb(1,2,3) followed by rgb(10,x,30) gives
        // 10, 2, 30.
        var cssArray = new int[3];
        // The character before ) must be a hex digit, so forms ending in % are left for the
        // percentage pass. rgba( never matches here because rgb must be followed directly by (.
        const string tempPatternA = "rgb[(].{1,}[0-9a-fA-F]{1}[)]";
        mc = Regex.Matches(rawCSSString, tempPatternA);
        foreach (Match m2 in mc)
        {
            // Substring(4) drops rgb( and Remove drops the ). For example, rgb(255, 0, 128)
            // becomes "255, 0, 128" and splits into 255, " 0" and " 128". int.TryParse accepts the
            // leading spaces.
            string tempMatchA = m2.Value.Substring(4);
            tempMatchA = tempMatchA.Remove(tempMatchA.Length - 1, 1);
            // Fewer than three comma-separated parts make the indexing below throw
            // IndexOutOfRangeException, which ends the whole import.
            string[] stringArray = tempMatchA.Split(seperatorA);
            // returns a bool so we can check if the int is good
            if (int.TryParse(stringArray[0], out int tempnumberA))
            {
                cssArray[0] = tempnumberA;
            }
            if (int.TryParse(stringArray[1], out tempnumberA))
            {
                cssArray[1] = tempnumberA;
            }
            if (int.TryParse(stringArray[2], out tempnumberA))
            {
                cssArray[2] = tempnumberA;
            }

            // Each int is cast to byte, and Color.FromRgb builds a color with full alpha.
            Color tempSldClr = Color.FromRgb((byte)cssArray[0], (byte)cssArray[1], (byte)cssArray[2]);
            Swatch tempSldSwatch = Swatch.FromColor(tempSldClr);
            sldSwatches.Add(tempSldSwatch);
        }

        // rgba()
        const string patternA = "rgba[(].{1,}[0-9a-fA-F]{1}[)]";
        mc = Regex.Matches(rawCSSString, patternA);
        foreach (Match m in mc)
        {
            // Same steps as the rgb() pass, with Substring(5) dropping rgba(. The fourth, alpha
            // part of the split is ignored.
            string mString2 = m.Value.Substring(5);
            mString2 = mString2.Remove(mString2.Length - 1, 1);
            string[] mStringArray = mString2.Split(seperatorA);
            if (int.TryParse(mStringArray[0], out int num))
            {
                cssArray[0] = num;
            }
            if (int.TryParse(mStringArray[1], out num))
            {
                cssArray[1] = num;
            }
            if (int.TryParse(mStringArray[2], out num))
            {
                cssArray[2] = num;
            }

            Color tempSldClr = Color.FromRgb((byte)cssArray[0], (byte)cssArray[1], (byte)cssArray[2]);
            Swatch tempSldSwatch = Swatch.FromColor(tempSldClr);
            sldSwatches.Add(tempSldSwatch);
        }

        var cssPercentageArray = new float[3];
        // Catches the percentage form, whose last character before ) is %, such as rgb(100%, 50%,
        // 0%).
        const string tempPatternD = "rgb[(].{1,}%[)]";
        mc = Regex.Matches(rawCSSString, tempPatternD);
        foreach (Match m3 in mc)
        {
            string tempMatchD = m3.Value.Substring(4);
            tempMatchD = tempMatchD.Remove(tempMatchD.Length - 1, 1);
            string[] stringArray = tempMatchD.Split(seperatorA);
            // remove % sign
            stringArray[0] = stringArray[0].Remove(stringArray[0].Length - 1, 1);
            stringArray[1] = stringArray[1].Remove(stringArray[1].Length - 1, 1);
            stringArray[2] = stringArray[2].Remove(stringArray[2].Length - 1, 1);
            // returns a bool so we can check if the int is good
            if (float.TryParse(stringArray[0], out float tempFloat))
            {
                // Dividing by 100 turns 100%, 50% and 0% into 1, 0.5 and 0. A failed parse keeps
                // the previous match's value in cssPercentageArray.
                cssPercentageArray[0] = tempFloat / 100;
            }
            if (float.TryParse(stringArray[1], out tempFloat))
            {
                cssPercentageArray[1] = tempFloat / 100;
            }
            if (float.TryParse(stringArray[2], out tempFloat))
            {
                cssPercentageArray[2] = tempFloat / 100;
            }

            // Color.FromScRgb takes these fractions as scRGB channels with alpha 1, not as bytes
            // from 0 to 255.
            Color tempSldClr = Color.FromScRgb(1, cssPercentageArray[0], cssPercentageArray[1], cssPercentageArray[2]);
            Swatch tempSldSwatch = Swatch.FromColor(tempSldClr);
            sldSwatches.Add(tempSldSwatch);
        }
        // hsl()
        var stringTempArray = new string[4];
        var doubleArray = new double[3];
        double tempDouble = 0.0;
        // hsla( does not match because hsl must be followed directly by (.
        const string tempPatternE = "hsl[(].{1,}[)]";
        mc = Regex.Matches(rawCSSString, tempPatternE);
        foreach (Match m2 in mc)
        {
            string tempMatchE = m2.Value.Substring(4);
            tempMatchE = tempMatchE.Remove(tempMatchE.Length - 1, 1);
            // Fewer than three parts make the % stripping below throw IndexOutOfRangeException.
            stringTempArray = tempMatchE.Split(seperatorA);
            // remove % sign
            stringTempArray[1] = stringTempArray[1].Remove(stringTempArray[1].Length - 1, 1);
            stringTempArray[2] = stringTempArray[2].Remove(stringTempArray[2].Length - 1, 1);
            // returns a bool so we can check if the int is good
            if (double.TryParse(stringTempArray[0], out tempDouble))
            {
                doubleArray[0] = tempDouble;
            }
            if (double.TryParse(stringTempArray[1], out tempDouble))
            {
                doubleArray[1] = tempDouble;
            }
            if (double.TryParse(stringTempArray[2], out tempDouble))
            {
                doubleArray[2] = tempDouble;
            }

            // hsl(120, 100%, 50%) reaches ColorFromHSL as 120, 100 and 50. Unlike the percentage
            // rgb() pass, nothing is divided by 100, and doubleArray keeps the last good value of
            // any part that fails to parse.
            Color tempSldClr = HsvConverters.ColorFromHSL(doubleArray[0], doubleArray[1], doubleArray[2]);
            Swatch tempSldSwatch = Swatch.FromColor(tempSldClr);
            sldSwatches.Add(tempSldSwatch);
        }
        // hsla()
        const string tempPatternF = "hsla[(].{1,}[)]";
        mc = Regex.Matches(rawCSSString, tempPatternF);
        foreach (Match m2 in mc)
        {
            // Substring(5) drops hsla(. The alpha part after the third comma is ignored, and
            // doubleArray is shared with the hsl() pass.
            string tempMatchF = m2.Value.Substring(5);
            tempMatchF = tempMatchF.Remove(tempMatchF.Length - 1, 1);
            stringTempArray = tempMatchF.Split(seperatorA);
            // remove % sign
            stringTempArray[1] = stringTempArray[1].Remove(stringTempArray[1].Length - 1, 1);
            stringTempArray[2] = stringTempArray[2].Remove(stringTempArray[2].Length - 1, 1);
            // returns a bool so we can check if the int is good
            if (double.TryParse(stringTempArray[0], out tempDouble))
            {
                doubleArray[0] = tempDouble;
            }
            if (double.TryParse(stringTempArray[1], out tempDouble))
            {
                doubleArray[1] = tempDouble;
            }
            if (double.TryParse(stringTempArray[2], out tempDouble))
            {
                doubleArray[2] = tempDouble;
            }

            Color tempSldClr = HsvConverters.ColorFromHSL(doubleArray[0], doubleArray[1], doubleArray[2]);
            Swatch tempSldSwatch = Swatch.FromColor(tempSldClr);
            sldSwatches.Add(tempSldSwatch);
        }
        // known colors
        List<string> myKnownColors = KnownColors();
        // Matches color="name" or color='name' with letters only. Substring(7) drops color= and
        // the opening quote, and Remove drops the closing one.
        const string tempPatternG = "color=['\"][a-zA-Z]{1,}['\"]";
        mc = Regex.Matches(rawCSSString, tempPatternG);
        foreach (Match m2 in mc)
        {
            string tempMatchG = m2.Value.Substring(7);
            tempMatchG = tempMatchG.Remove(tempMatchG.Length - 1, 1);
            if (myKnownColors.Contains(tempMatchG, StringComparer.OrdinalIgnoreCase))
            {
                // WPF's ColorConverter turns the name into a Color. The swatch is named with the
                // text as it appears in the file, keeping its casing.
                object colorCheck = ColorConverter.ConvertFromString(tempMatchG);
                if (colorCheck is Color tempSldClr)
                {
                    Swatch tempSldSwatch = Swatch.FromColorAndName(tempSldClr, tempMatchG);
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }
        // This also matches the tail of longer properties, so background-color:red; gives a swatch
        // for red. No space may follow the colon here; the next pattern takes exactly one space.
        const string tempPatternH = "color:[a-zA-Z]{1,};";
        mc = Regex.Matches(rawCSSString, tempPatternH);
        foreach (Match m2 in mc)
        {
            string tempMatchH = m2.Value.Substring(6);
            tempMatchH = tempMatchH.Remove(tempMatchH.Length - 1, 1);
            if (myKnownColors.Contains(tempMatchH, StringComparer.OrdinalIgnoreCase))
            {
                object colorCheck = ColorConverter.ConvertFromString(tempMatchH);
                if (colorCheck is Color tempSldClr)
                {
                    Swatch tempSldSwatch = Swatch.FromColorAndName(tempSldClr, tempMatchH);
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }
        const string tempPatternI = "color: [a-zA-Z]{1,};";
        mc = Regex.Matches(rawCSSString, tempPatternI);
        foreach (Match m2 in mc)
        {
            string tempMatchI = m2.Value.Substring(7);
            tempMatchI = tempMatchI.Remove(tempMatchI.Length - 1, 1);
            if (myKnownColors.Contains(tempMatchI, StringComparer.OrdinalIgnoreCase))
            {
                object colorCheck = ColorConverter.ConvertFromString(tempMatchI);
                if (colorCheck is Color tempSldClr)
                {
                    Swatch tempSldSwatch = Swatch.FromColorAndName(tempSldClr, tempMatchI);
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }

        // The two quotes may differ, so fill="red' also matches. Substring(6) drops fill= and the
        // opening quote.
        const string tempPatternK2 = "fill=('|\")[a-zA-Z]{1,}('|\")";
        mc = Regex.Matches(rawCSSString, tempPatternK2);
        foreach (Match m2 in mc)
        {
            string tempMatchK = m2.Value.Substring(6);
            tempMatchK = tempMatchK.Remove(tempMatchK.Length - 1, 1);
            if (myKnownColors.Contains(tempMatchK, StringComparer.OrdinalIgnoreCase))
            {
                object colorCheck = ColorConverter.ConvertFromString(tempMatchK);
                if (colorCheck is Color tempSldClr)
                {
                    Swatch tempSldSwatch = Swatch.FromColorAndName(tempSldClr, tempMatchK);
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }
        // Only fill:name; with no space after the colon is found. fill: name; matches no fill
        // pattern.
        const string tempPatternJ = "fill:[a-zA-Z]{1,};";
        mc = Regex.Matches(rawCSSString, tempPatternJ);
        foreach (Match m2 in mc)
        {
            string tempMatchJ = m2.Value.Substring(5);
            tempMatchJ = tempMatchJ.Remove(tempMatchJ.Length - 1, 1);
            if (myKnownColors.Contains(tempMatchJ, StringComparer.OrdinalIgnoreCase))
            {
                object colorCheck = ColorConverter.ConvertFromString(tempMatchJ);
                if (colorCheck is Color tempSldClr)
                {
                    Swatch tempSldSwatch = Swatch.FromColorAndName(tempSldClr, tempMatchJ);
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }
        const string tempPatternM = "stroke=('|\")[a-zA-Z]{1,}('|\")";
        mc = Regex.Matches(rawCSSString, tempPatternM);
        foreach (Match m2 in mc)
        {
            // Substring(8) drops stroke= and its quote. As with fill, stroke: name; with a space
            // is not matched.
            string tempMatchM = m2.Value.Substring(8);
            tempMatchM = tempMatchM.Remove(tempMatchM.Length - 1, 1);
            if (myKnownColors.Contains(tempMatchM, StringComparer.OrdinalIgnoreCase))
            {
                object colorCheck = ColorConverter.ConvertFromString(tempMatchM);
                if (colorCheck is Color tempSldClr)
                {
                    Swatch tempSldSwatch = Swatch.FromColorAndName(tempSldClr, tempMatchM);
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }
        const string tempPatternL = "stroke:[a-zA-Z]{1,};";
        mc = Regex.Matches(rawCSSString, tempPatternL);
        foreach (Match m2 in mc)
        {
            string tempMatchL = m2.Value.Substring(7);
            tempMatchL = tempMatchL.Remove(tempMatchL.Length - 1, 1);
            if (myKnownColors.Contains(tempMatchL, StringComparer.OrdinalIgnoreCase))
            {
                object colorCheck = ColorConverter.ConvertFromString(tempMatchL);
                if (colorCheck is Color tempSldClr)
                {
                    Swatch tempSldSwatch = Swatch.FromColorAndName(tempSldClr, tempMatchL);
                    sldSwatches.Add(tempSldSwatch);
                }
            }
        }
        // Swatches come back in pass order with no duplicates removed here, so a color written in
        // several forms appears several times.
        return sldSwatches;
    }

    /// <summary>
    /// Collects the names of System.Drawing.KnownColor values from index 27 up to seven entries
    /// before the end. Enum.GetValues orders the values numerically, so the slice depends on the
    /// enum's numeric values.
    /// </summary>
    private static List<string> KnownColors()
    {
        var myKnownColors = new List<string>();
        Type type = typeof(System.Drawing.KnownColor);
        Array enumArray = Enum.GetValues(type);
        int black = 27;
        int finalColor = enumArray.Length - 7;
        for (int colorcount = black; colorcount < finalColor; colorcount++)
        {
            myKnownColors.Add(enumArray.GetValue(colorcount).ToString());
        }
        return myKnownColors;
    }
}
