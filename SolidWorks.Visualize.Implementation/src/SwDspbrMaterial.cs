/*
 * Wraps a SolidWorks DSPBR material as an immutable snapshot of its numeric values, int color
 * values and texture paths, all copied once in the constructor. Equality and the standard hash
 * reflect over every public property. VisuallyEquals relaxes that comparison for floats and
 * strings. GetVisualHash instead hashes a fixed, explicit list of properties into a compact 32-bit
 * key. Because every stored property is get-only, these results stay the same for an object's
 * whole lifetime.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using SolidWorks.Interop.sldworks;

public class SwDspbrMaterial : IEquatable<SwDspbrMaterial>
{
    // Implement IEquatable to compare all properties
    public bool Equals(SwDspbrMaterial other)
    {
        if (other == null)
            return false;

        // GetProperties also returns the computed UsesTextures, so it is compared too. It is
        // derived from the texture paths, so once those match it matches as well. Floats are
        // compared exactly here, with no tolerance.
        var props = GetType().GetProperties(); // Get all public properties

        // Compare all properties
        return props.All(prop =>
        {
            var currentValue = prop.GetValue(this);
            var otherValue = prop.GetValue(other);
            return object.Equals(currentValue, otherValue);
        });
    }

    // Override `Equals` and `GetHashCode` for completeness
    public override bool Equals(object obj)
    {
        // Any object that is not an SwDspbrMaterial, including null, becomes null through the as
        // cast and so compares unequal.
        return Equals(obj as SwDspbrMaterial);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // This uses the same property set as Equals, so equal objects get equal hashes. The
            // unchecked block lets the multiply wrap instead of throwing in a checked build.
            // Multiplication binds tighter than ^, so each step is (hash * 31) ^ valueHash, and
            // null values contribute 0.
            int hash = 17;
            foreach (var prop in GetType().GetProperties())
            {
                var value = prop.GetValue(this);
                hash = hash * 31 ^ (value != null ? value.GetHashCode() : 0);
            }
            return hash;
        }
    }


    /// <summary>
    /// The tolerance is absolute. With the default 0.00001, Roughness 0.5 against 0.500004 differs
    /// by 0.000004 and passes, while 0.50002 fails. The comparison returns at the first mismatch.
    /// </summary>
    public bool VisuallyEquals(SwDspbrMaterial other, float tolerance = 0.00001f)
    {
        if (other == null) return false;

        var props = GetType().GetProperties();

        foreach (var prop in props)
        {
            var valA = prop.GetValue(this);
            var valB = prop.GetValue(other);

            if (valA is float fA && valB is float fB)
            {
                if (Math.Abs(fA - fB) > tolerance)
                    return false;
            }
            else if (valA is int iA && valB is int iB)
            {
                if (iA != iB)
                    return false;
            }
            else if (valA is string sA && valB is string sB)
            {
                // Texture paths and SubType match regardless of case, so "Wood.PNG" equals
                // "wood.png".
                if (!string.Equals(sA, sB, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            else
            {
                // This branch is reached for the bool UsesTextures and for any other property that
                // is not float, int or string.
                if (!object.Equals(valA, valB))
                    return false;
            }
        }

        return true;
    }

    public uint GetVisualHash()
    {
        // Property values are appended back to back in a fixed order, with no separator, using
        // StringBuilder's default formatting. Reordering, adding or removing lines changes every
        // hash produced.
        var sb = new StringBuilder();

        sb.Append(Albedo);
        sb.Append(Metallic);
        sb.Append(Roughness);
        sb.Append(Anisotropy);
        sb.Append(AnisotropyRotation);
        sb.Append(Transparency);
        sb.Append(CutoutOpacity);
        sb.Append(FlipFlop);
        sb.Append(IndexOfRefraction);
        sb.Append(Specular);
        sb.Append(SpecularTintColor);
        sb.Append(SheenRoughness);
        sb.Append(SheenColor);
        sb.Append(SubsurfaceAnisotropy);
        sb.Append(EmissionColor);
        sb.Append(EmissionValue);
        sb.Append(EmissionEnergyNormalization);
        sb.Append(EmissionMode);
        sb.Append(Clearcoat);
        sb.Append(ClearcoatRoughness);
        sb.Append(FlipFlopColor);
        sb.Append(ThinWalled);
        sb.Append(AttenuationDistance);
        sb.Append(AttenuationColor);
        sb.Append(SubsurfaceColor);
        sb.Append(Translucency);
        sb.Append(TranslucencyColor);
        sb.Append(AbbeNumber);
        sb.Append(SubType);
        sb.Append(RealViewToDSPBRTextureScale);
        sb.Append(FlakeColor);
        sb.Append(FlakeCoverage);
        sb.Append(FlakeRoughness);
        sb.Append(FlakeSize);
        sb.Append(ThinFilm);
        sb.Append(ThinFilmThickness);
        sb.Append(ThinFilmIOR);
        sb.Append(AlbedoTexture);
        sb.Append(NormalTexture);
        sb.Append(RoughnessTexture);
        sb.Append(CutoutOpacityTexture);
        sb.Append(ClearcoatNormalTexture);
        sb.Append(FlakeTexture);
        sb.Append(DisplacementTexture);
        sb.Append(ThinFilmThicknessTexture);

        // The exact text is hashed, so two materials that VisuallyEquals accepts through tolerance
        // or case-insensitive paths can still get different visual hashes.
        using (var sha256 = System.Security.Cryptography.SHA256.Create())
        {
            byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
            // Only the first four bytes of the 32-byte SHA-256 digest are kept, read by
            // BitConverter in the machine's byte order. Distinct materials can therefore share a
            // value.
            return BitConverter.ToUInt32(hashBytes, 0);
        }
    }


    public override string ToString()
    {
        // F3 rounds to three decimals, so Roughness 0.12345 shows as 0.123.
        return $"[SwDspbrMaterial] SubType: {SubType}, Roughness: {Roughness:F3}, Metallic: {Metallic:F3}, Transparency: {Transparency:F3}";
    }

    /// <summary>
    /// The constructor turns null paths into empty strings, so a texture counts as used only when
    /// its path has at least one character.
    /// </summary>
    public bool UsesTextures =>
            !string.IsNullOrEmpty(AlbedoTexture) ||
            !string.IsNullOrEmpty(NormalTexture) ||
            !string.IsNullOrEmpty(RoughnessTexture) ||
            !string.IsNullOrEmpty(CutoutOpacityTexture) ||
            !string.IsNullOrEmpty(ClearcoatNormalTexture) ||
            !string.IsNullOrEmpty(FlakeTexture) ||
            !string.IsNullOrEmpty(DisplacementTexture) ||
            !string.IsNullOrEmpty(ThinFilmThicknessTexture);

    // Constructor
    public SwDspbrMaterial(DSPBRMaterial m)
    {
        // Initialize all properties
        Albedo = m.Albedo;
        // Numeric members are cast to float, so they are stored at single precision, while the int
        // color fields and flags are copied as they are. A null m throws NullReferenceException on
        // the first member access.
        Metallic = (float)m.Metallic;
        Roughness = (float)m.Roughness;
        Anisotropy = (float)m.Anisotropy;
        AnisotropyRotation = (float)m.AnisotropyRotation;
        Transparency = (float)m.Transparency;
        CutoutOpacity = (float)m.CutoutOpacity;
        FlipFlop = (float)m.FlipFlop;
        IndexOfRefraction = (float)m.IndexOfRefraction;
        Specular = (float)m.Specular;
        SpecularTintColor = m.SpecularTintColor;
        SheenRoughness = (float)m.SheenRoughness;
        SheenColor = m.SheenColor;
        SubsurfaceAnisotropy = (float)m.SubsurfaceAnisotropy;
        EmissionColor = m.EmissionColor;
        EmissionValue = (float)m.EmissionValue;
        EmissionEnergyNormalization = m.EmissionEnergyNormalization;
        EmissionMode = m.EmissionMode;
        Clearcoat = (float)m.Clearcoat;
        ClearcoatRoughness = (float)m.ClearcoatRoughness;
        FlipFlopColor = m.FlipFlopColor;
        ThinWalled = m.ThinWalled;
        AttenuationDistance = (float)m.AttenuationDistance;
        AttenuationColor = m.AttenuationColor;
        SubsurfaceColor = m.SubsurfaceColor;
        Translucency = (float)m.Translucency;
        TranslucencyColor = m.TranslucencyColor;
        AbbeNumber = (float)m.AbbeNumber;
        // SubType and the texture paths map null to "", so comparison, hashing and UsesTextures
        // never see null strings.
        SubType = m.SubType ?? "";
        RealViewToDSPBRTextureScale = (float)m.RealViewToDSPBRTextureScale;
        FlakeColor = m.FlakeColor;
        FlakeCoverage = (float)m.FlakeCoverage;
        FlakeRoughness = (float)m.FlakeRoughness;
        FlakeSize = (float)m.FlakeSize;
        ThinFilm = (float)m.ThinFilm;
        ThinFilmThickness = (float)m.ThinFilmThickness;
        ThinFilmIOR = (float)m.ThinFilmIOR;
        AlbedoTexture = m.AlbedoTexture ?? "";
        NormalTexture = m.NormalTexture ?? "";
        RoughnessTexture = m.RoughnessTexture ?? "";
        CutoutOpacityTexture = m.CutoutOpacityTexture ?? "";
        ClearcoatNormalTexture = m.ClearcoatNormalTexture ?? "";
        FlakeTexture = m.FlakeTexture ?? "";
        DisplacementTexture = m.DisplacementTexture ?? "";
        ThinFilmThicknessTexture = m.ThinFilmThicknessTexture ?? "";
    }


    #region read-only properties

    /// <summary>
    /// Colors such as Albedo and the tint colors are held as the int values the interop material
    /// returns. Their packing is not interpreted anywhere in this class.
    /// </summary>
    public int Albedo { get; }
    public float Metallic { get; }
    public float Roughness { get; }
    public float Anisotropy { get; }
    public float AnisotropyRotation { get; }
    public float Transparency { get; }
    public float CutoutOpacity { get; }
    public float FlipFlop { get; }
    public float IndexOfRefraction { get; }
    public float Specular { get; }
    public int SpecularTintColor { get; }
    public float SheenRoughness { get; }
    public int SheenColor { get; }
    public float SubsurfaceAnisotropy { get; }
    public int EmissionColor { get; }
    public float EmissionValue { get; }
    public int EmissionEnergyNormalization { get; }
    public int EmissionMode { get; }
    public float Clearcoat { get; }
    public float ClearcoatRoughness { get; }
    public int FlipFlopColor { get; }
    public int ThinWalled { get; }
    public float AttenuationDistance { get; }
    public int AttenuationColor { get; }
    public int SubsurfaceColor { get; }
    public float Translucency { get; }
    public int TranslucencyColor { get; }
    public float AbbeNumber { get; }
    public string SubType { get; }
    public float RealViewToDSPBRTextureScale { get; }
    public int FlakeColor { get; }
    public float FlakeCoverage { get; }
    public float FlakeRoughness { get; }
    public float FlakeSize { get; }
    public float ThinFilm { get; }
    public float ThinFilmThickness { get; }
    public float ThinFilmIOR { get; }
    public string AlbedoTexture { get; }
    public string NormalTexture { get; }
    public string RoughnessTexture { get; }
    public string CutoutOpacityTexture { get; }
    public string ClearcoatNormalTexture { get; }
    public string FlakeTexture { get; }
    public string DisplacementTexture { get; }
    public string ThinFilmThicknessTexture { get; }
    #endregion
}
