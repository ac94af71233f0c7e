namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Utility class for creating/initializing Look2MaterialData.
    /// </summary>
    public static class Look2MaterialDataFactory
    {
        /// <summary>
        /// Creates an Exchange Look2MaterialData object with no Look2 Material attribute information.
        /// </summary>
        /// <returns>Empty Look2MaterialData object.</returns>
        public static Look2MaterialData CreateEmptyMaterialData()
        {
            // Create a Look2 Material data formatted for Exchange that contains no Look2-specific attribute/values.
            Look2MaterialData materialData = new Look2MaterialData();

            // Apply any known Exchange material properties to materialData...
            Look2PropertyAttributeSynchronizer.UpdateProperties(materialData);

            // Re-save all properties into Look2/Mental Ray attribute values for materialData...
            Look2PropertyAttributeSynchronizer.UpdateAttributes(materialData);

            // The result has Exchange properties filled and written back into Look2 attributes,
            // even though the starting object carries no attributes from a file.
            return materialData;
        }

        /// <summary>
        /// Creates an Exchange Look2MaterialData object with a default Look2 Material attribute information.
        /// </summary>
        /// <returns>Default Look2MaterialData object.</returns>
        public static Look2MaterialData CreateTemplatedMaterialData()
        {
            // Create Look2MaterialData from template XML located with this class' DLL assembly...
            Look2MaterialData materialData = null;
            // This embedded resource name must match the template's namespace-qualified manifest
            // name; otherwise the stream is null and deserialization gets nothing to read.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.ImportExport.Look2MaterialUtility.MaterialTemplate.xml"))
            {
                materialData = Look2MaterialXmlDeserializer.DeserializeMaterial(stream);           
            }

            // Update all Exchange properties post-deserialization...
            Look2PropertyAttributeSynchronizer.UpdateProperties(materialData);

            // Known exceptions to standard Look2 value scalar binding that we will continue putting out...
            if (materialData.DiffuseTextureData != null)
            {
                // These V-flip values are set after UpdateProperties, so they override whatever
                // the template attributes gave for each texture that is present.
                materialData.DiffuseTextureData.FlipSourceVCoordinates = true;
            }

            if (materialData.SpecularTextureData != null)
            {
                materialData.SpecularTextureData.FlipSourceVCoordinates = true;
            }

            if (materialData.AnisotropicTextureData != null)
            {
                materialData.AnisotropicTextureData.FlipSourceVCoordinates = true;
            }

            if (materialData.BumpTextureData != null)
            {
                materialData.BumpTextureData.FlipSourceVCoordinates = true;
                // The templated path also negates bump amplification; CreateMaterialData does not,
                // so the two factories differ for bump textures.
                materialData.BumpTextureData.Amplification = -materialData.BumpTextureData.Amplification;
            }

            if (materialData.TransparencyTextureData != null)
            {
                materialData.TransparencyTextureData.FlipSourceVCoordinates = true;
            }

            return materialData;
        }

        /// <summary>
        /// Creates an Exchange Look2MaterialData object with supplied Look2 Material attribute information.
        /// </summary>
        /// <param name="rootAttribute">Root attribute object to associate with loaded Look2MaterialData object.</param>
        /// <returns>Look2MaterialData object based on supplied attributes</returns>
        public static Look2MaterialData CreateMaterialData(Look2AttributeData rootAttribute)
        {
            // Create a Look2 Material data object that is blank (doesn't contain sub-attributes)...
            Look2MaterialData materialData = new Look2MaterialData();

            // Assign root attribute manually...
            materialData.RootAttribute = rootAttribute;

            // Apply any known exchange material properties to materialData...
            Look2PropertyAttributeSynchronizer.UpdateProperties(materialData);

            // Known exceptions to standard Look2 value scalar binding that we will continue putting out...
            if (materialData.DiffuseTextureData != null)
            {
                // This is the same V-flip override as the templated path, applied after properties
                // are filled from the supplied root attribute.
                materialData.DiffuseTextureData.FlipSourceVCoordinates = true;
            }

            if (materialData.SpecularTextureData != null)
            {
                materialData.SpecularTextureData.FlipSourceVCoordinates = true;
            }

            if (materialData.AnisotropicTextureData != null)
            {
                materialData.AnisotropicTextureData.FlipSourceVCoordinates = true;
            }

            if (materialData.BumpTextureData != null)
            {
                // Amplification is left as it was here, unlike in CreateTemplatedMaterialData.
                materialData.BumpTextureData.FlipSourceVCoordinates = true;
            }

            if (materialData.TransparencyTextureData != null)
            {
                materialData.TransparencyTextureData.FlipSourceVCoordinates = true;
            }

            return materialData;
        }
    }
}
