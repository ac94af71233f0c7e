/*
 * Reads a big-endian swatch file into a palette named after the file. ImportColors passes each
 * colour from ParseAcoFile into the palette. ParseAcoFile reads a version and a count, then one
 * record per colour: a space code and four 16-bit words, turned into a colour by ToColor. When a
 * version 1 section is followed by a version 2 section, the named colours of the second replace
 * the first list. Truncated input makes ReadUInt16 throw EndOfStreamException, which leaves
 * ImportColors uncaught.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using Daldarix.Presentation.BasicControls.ColorControls;

namespace Daldarix.LorbeTra.Manipulate.SwatchPalettes;

/// <summary>
/// Reads a colour swatch (.aco) file: big-endian sections of version, count and colours. A version
/// 2 section, which follows version 1 and adds a name to each colour, is read when present.
/// RGB, HSB, CMYK and grayscale colours are read; other colour spaces are skipped.
/// </summary>
public class ReaderAco : ISwatchPaletteImporter
{
    private const ushort RgbSpace = 0;
    private const ushort HsbSpace = 1;
    private const ushort CmykSpace = 2;
    private const ushort GrayscaleSpace = 8;

    public string FileExtension { get; } = ".aco";

    public SwatchPalette ImportColors(string swatchPaletteFilePath)
    {
        var importedPalette = new SwatchPalette(true)
        {
            Name = Path.GetFileNameWithoutExtension(swatchPaletteFilePath)
        };
        foreach (Swatch parsedColor in ParseAcoFile(swatchPaletteFilePath))
        {
            importedPalette.AddSwatchToPallet(parsedColor);
        }
        return importedPalette;
    }

    private IEnumerable<Swatch> ParseAcoFile(string swatchPaletteFilePath)
    {
        var swatches = new List<Swatch>();
        using var reader = new BinaryReader(File.OpenRead(swatchPaletteFilePath));

        ushort version = ReadUInt16(reader);
        ushort count = ReadUInt16(reader);
        // The loop reads exactly count records, so a count larger than the data ends in
        // EndOfStreamException rather than a short list.
        for (int i = 0; i < count; i++)
        {
            swatches.Add(ReadSwatch(reader, false));
        }

        // Version 2 repeats the colours with their names, so its list replaces the first.
        if (version == 1 && reader.BaseStream.Position + 4 <= reader.BaseStream.Length && ReadUInt16(reader) == 2)
        {
            count = ReadUInt16(reader);
            swatches.Clear();
            for (int i = 0; i < count; i++)
            {
                swatches.Add(ReadSwatch(reader, true));
            }
        }

        // ReadSwatch returns null for unsupported colour spaces, so the palette can hold fewer
        // colours than the file's count.
        swatches.RemoveAll(swatch => swatch == null);
        return swatches;
    }

    private static Swatch ReadSwatch(BinaryReader reader, bool named)
    {
        ushort colorSpace = ReadUInt16(reader);
        // All four words are read whatever the space, so the stream stays aligned on the next
        // record even when this one is dropped.
        var w = new ushort[4];
        for (int i = 0; i < w.Length; i++)
        {
            w[i] = ReadUInt16(reader);
        }

        string name = string.Empty;
        if (named)
        {
            // The length counts the UTF-16 characters including the closing zero.
            int length = (int)((uint)ReadUInt16(reader) << 16 | ReadUInt16(reader));
            // The length is a 32-bit value built from two words. For example, the name "Red" has
            // length 4, so 8 bytes are read and the closing zero is trimmed.
            byte[] text = reader.ReadBytes(length * 2);
            name = Encoding.BigEndianUnicode.GetString(text).TrimEnd('\0');
        }

        Color? color = ToColor(colorSpace, w);
        return color.HasValue ? Swatch.FromColorAndName(color.Value, name) : null;
    }

    private static Color? ToColor(ushort colorSpace, ushort[] w)
    {
        switch (colorSpace)
        {
            case RgbSpace:
                // Each channel keeps only its high byte, so 65535 gives 255 and 32768 gives 128.
                return Color.FromRgb((byte)(w[0] >> 8), (byte)(w[1] >> 8), (byte)(w[2] >> 8));
            case HsbSpace:
                // The hue word scales to 0–360 degrees; saturation and brightness scale to 0–1.
                return FromHsb(w[0] / 65535.0 * 360.0, w[1] / 65535.0, w[2] / 65535.0);
            case CmykSpace:
                // Zero is full ink, 65535 no ink.
                double k = w[3] / 65535.0;
                // Each channel is multiplied by k. For example, cyan 65535 (no ink) with key 32768
                // gives 0.5 and so red 128.
                return Color.FromRgb(ToByte(w[0] / 65535.0 * k), ToByte(w[1] / 65535.0 * k), ToByte(w[2] / 65535.0 * k));
            case GrayscaleSpace:
                // Zero to 10000, where 10000 is black.
                byte gray = ToByte(1.0 - Math.Min(w[0], (ushort)10000) / 10000.0);
                // For example, 2500 gives 1 − 0.25 = 0.75, which is 191. Values above 10000 are
                // clamped to black.
                return Color.FromRgb(gray, gray, gray);
            default:
                return null;
        }
    }

    private static Color FromHsb(double hue, double saturation, double brightness)
    {
        double chroma = brightness * saturation;
        // A hue of 360 wraps to sector 0 and so draws as red. For example, hue 120 with full
        // saturation and brightness gives sector 2 and x = 0, which is pure green.
        double sector = hue / 60.0 % 6.0;
        double x = chroma * (1 - Math.Abs(sector % 2 - 1));
        double r = 0, g = 0, b = 0;
        switch ((int)sector)
        {
            case 0: r = chroma; g = x; break;
            case 1: r = x; g = chroma; break;
            case 2: g = chroma; b = x; break;
            case 3: g = x; b = chroma; break;
            case 4: r = x; b = chroma; break;
            default: r = chroma; b = x; break;
        }
        double m = brightness - chroma;
        return Color.FromRgb(ToByte(r + m), ToByte(g + m), ToByte(b + m));
    }

    private static byte ToByte(double unit)
    {
        // Input is clamped to 0–1 before scaling. For example, 0.5 gives 127.5, which rounds to
        // 128.
        return (byte)Math.Round(Math.Max(0.0, Math.Min(1.0, unit)) * 255.0);
    }

    private static ushort ReadUInt16(BinaryReader reader)
    {
        byte[] bytes = reader.ReadBytes(2);
        if (bytes.Length < 2)
        {
            throw new EndOfStreamException();
        }
        // The first byte is the high one, so the bytes 0x01 then 0x02 give 258.
        return (ushort)(bytes[0] << 8 | bytes[1]);
    }
}
