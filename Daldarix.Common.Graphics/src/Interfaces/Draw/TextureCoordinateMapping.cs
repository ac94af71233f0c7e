using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Base class that defines the texture coordinate mapping for textures.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Serializable]
    [XmlInclude(typeof(TextureCoordinateMappingProcedural))]
    [XmlInclude(typeof(TextureCoordinateMappingOrtho))]
    [XmlInclude(typeof(TextureCoordinateMappingSphere))]
    [XmlInclude(typeof(TextureCoordinateMappingBox))]
    [XmlInclude(typeof(TextureCoordinateMappingCylinder))]
    [XmlInclude(typeof(TextureCoordinateMappingRadial))]
    [XmlInclude(typeof(TextureCoordinateMappingPerspective))]
    public abstract class TextureCoordinateMapping
    {
        /// <summary>
        /// Get the mapping mode index for this Texture Coordinate Generator. A common concept in BluePrint engine.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns></returns>
        public abstract TextureCoordinateGenerationEnum GetMaterialHashEnumerationType(IMesh mesh);

        /// <summary>
        /// Gets the number of components.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="tcc">The TCC.</param>
        /// <returns></returns>
        public abstract int GetNumberOfTextureCoordinateComponents(IMesh mesh, TextureCoordinateChannel tcc);

        /// <summary>
        /// Gets the mapping at the position, normal, index, and tcind of the mesh.
        /// </summary>
        /// <param name="vertexindex">Index of the vertex.</param>
        /// <param name="mesh">The mesh.</param>
        /// <param name="tcc">The TCC.</param>
        /// <param name="TextureCoordinate">The texture coordinate.</param>
        /// <param name="Tangent">The tangent.</param>
        /// <returns></returns>
        public abstract bool GetMappingAt(int vertexindex, IMesh mesh, TextureCoordinateChannel tcc, ref Float4 TextureCoordinate, ref Float3 Tangent);

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // MemberwiseClone makes a shallow copy. Value-type fields such as matrices are copied,
            // but any reference-type fields stay shared with the original.
            return MemberwiseClone();
        }
    }
}
