using System;
using System.Linq;
using System.Xml.Serialization;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Base.Types;
using Float4 = Daldarix.Common.Base.Types.Float4;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Defines a texture coordinate mapping that performs a cube (box) mapping.
    /// </summary>
    [Serializable]
    public class TextureCoordinateMappingBox : TextureCoordinateMappingProcedural
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingBox"/> class.
        /// </summary>
        public TextureCoordinateMappingBox()
            : base(Matrix34.Identity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingBox"/> class.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public TextureCoordinateMappingBox(Matrix34 transform)
            : base(transform)
        {
        }

        #endregion

        #region TextureCoordinateMappingProcedural Members

        /// <summary>
        /// Gets the mapping at position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="normal">The normal.</param>
        /// <param name="tc">The tc.</param>
        /// <param name="tangent">The tangent.</param>
        public override void GenerateMappingAt(Float3 position, Float3 normal, ref Float2 tc, ref Float3 tangent)
        {
            // Normal, position need to be transformed ito local space of the texture
            Float3 lposition = TexGenTransform.Transform(position);
            // The normal uses only the 3x3 part, so the transform's translation does not shift it.
            Float3 lnormal = TexGenTransform.Transform3x3(normal);
            // Absolute components choose the dominant axis, which selects one of six box faces.
            Float3 nnormal = new Float3(Math.Abs(lnormal.X), Math.Abs(lnormal.Y), Math.Abs(lnormal.Z));

            // Both outputs are reset first so that every branch starts from zero.
            tc = Float2.Origin;
            tangent = Float3.Origin;

            // At this stage, lposition possitively range from [-1,1]
            if (nnormal.X > nnormal.Y && nnormal.X > nnormal.Z)
            {
                // The sign of the dominant axis picks the opposite face of the same pair, flipping
                // U and the tangent direction.
                if (lnormal.X > 0)
                {
                    tc.X = -lposition.Z;
                    tc.Y = -lposition.Y;
                    tangent = new Float3(0, 0, -1);
                }
                else
                {
                    tc.X = lposition.Z;
                    tc.Y = -lposition.Y;
                    tangent = new Float3(0, 0, 1);
                }
            }
            else if (nnormal.Y > nnormal.Z)
            {
                if (lnormal.Y > 0)
                {
                    tc.X = lposition.X;
                    tc.Y = lposition.Z;
                    tangent = new Float3(1, 0, 0);
                }
                else
                {
                    tc.X = -lposition.X;
                    tc.Y = lposition.Z;
                    tangent = new Float3(-1, 0, 0);
                }
            }
            else
            {
                // This branch also catches an all-zero normal, where nothing is greater, so it is
                // treated as a Z face.
                if (lnormal.Z > 0)
                {
                    tc.X = lposition.X;
                    tc.Y = -lposition.Y;
                    tangent = new Float3(1, 0, 0);
                }
                else
                {
                    tc.X = -lposition.X;
                    tc.Y = -lposition.Y;
                    tangent = new Float3(-1, 0, 0);
                }
            }

            // Maps the local [-1,1] range onto [0,1] texture space. Example: -1 becomes 0, 0
            // becomes 0.5, and 1 becomes 1.
            tc.X = (tc.X * 0.5f) + 0.5f;
            tc.Y = (tc.Y * 0.5f) + 0.5f;

            // The tangent is built in texture space and must be brought back through the same 3x3
            // part of the transform.
            tangent = TexGenTransform.Transform3x3(tangent);
        }
        #endregion

        #region TextureCoordinateMapping Members

        /// <summary>
        /// Get the mapping mode index for this Texture Coordinate Generator. A Common concept in BluePrint engine.
        /// </summary>
        /// <param name="mesh"></param>
        /// <returns>The corresponding <see cref="TextureCoordinateGenerationEnum"/>.</returns>
        public override TextureCoordinateGenerationEnum GetMaterialHashEnumerationType(IMesh mesh)
        {
            return TextureCoordinateGenerationEnum.Boxmap;
        }
        #endregion
    }

    /// <summary>
    /// Defines a cylinderical mapping where one part is centered at the origin, the other half goes from [0,width]
    /// </summary>
    [Serializable]
    public class TextureCoordinateMappingCylinder : TextureCoordinateMappingProcedural
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingCylinder"/> class.
        /// </summary>
        public TextureCoordinateMappingCylinder()
            : base(Matrix34.Identity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingCylinder"/> class.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public TextureCoordinateMappingCylinder(Matrix34 transform)
            : base(transform)
        {
            // Only this constructor sets Normalized. The parameterless one chains to the base
            // directly and leaves it false, which selects the legacy hash type.
            this.Normalized = true;
        }

        #endregion

        #region StaticMemberLibraryTextureCoordinateMappingProcedural Members

        /// <summary>
        /// Gets the mapping at position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="normal">The normal.</param>
        /// <param name="tc">The tc.</param>
        /// <param name="tangent">The tangent.</param>
        public override void GenerateMappingAt(Float3 position, Float3 normal, ref Float2 tc, ref Float3 tangent)
        {
            // Normal, position need to be transformed ito local space of the texture
            Float3 lposition = TexGenTransform.Transform(position);

            tc = Float2.Origin;
            // Divides the angle by 2π and offsets it by 0.5 to get U. Assuming CalculateTheta
            // returns a value in [-π,π], this gives U in [0,1].
            tc.X = Float3.CalculateTheta(lposition) / (2.0f * (float)Math.PI) + 0.5f;
            tc.X = 1 - tc.X; // Flip the results since we expect the theta sweep always goes counterclockwise 
            // When not normalized, V is the raw local height and is not clamped.
            tc.Y = lposition.Y;
            if (Normalized)
            {
                // Maps local Y from [-1,1] to V in [0,1], with the top at 0. Example: Y=1 gives 0
                // and Y=-1 gives 1.
                tc.Y = (-tc.Y + 1.0f) * 0.5f;
            }
            // This is the horizontal direction around the axis. On the axis itself, where X and Z
            // are both 0, the vector to normalize has zero length.
            tangent = Float3.Normalize(new Float3(lposition.Z, 0, -lposition.X));
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TextureCoordinateMappingCylinder"/> is normalized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if normalized; otherwise, <c>false</c>.
        /// </value>
        public bool Normalized { get; set; }
        #endregion

        #region TextureCoordinateMapping Members

        /// <summary>
        /// Get the mapping mode index for this Texture Coordinate Generator. A Common concept in BluePrint engine.
        /// </summary>
        /// <param name="mesh"></param>
        public override TextureCoordinateGenerationEnum GetMaterialHashEnumerationType(IMesh mesh)
        {
            // The hash type depends on Normalized, so toggling it changes the material's mapping
            // identity.
            return Normalized ? (TextureCoordinateGenerationEnum.Cylindrical) : (TextureCoordinateGenerationEnum.CylindricalLegacy);
        }
        #endregion
    }

    /// <summary>
    /// Defines the orthographic mapping to the texture pattern.
    /// </summary>
    [Serializable]
    public class TextureCoordinateMappingOrtho : TextureCoordinateMappingProcedural
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingOrtho"/> class.
        /// </summary>
        public TextureCoordinateMappingOrtho()
            : base(Matrix34.Identity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingOrtho"/> class.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public TextureCoordinateMappingOrtho(Matrix34 transform)
            : base(transform)
        {
        }

        #endregion

        #region StaticMemberLibraryTextureCoordinateMappingProcedural Members

        /// <summary>
        /// Gets the mapping at position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="normal">The normal.</param>
        /// <param name="tc">The tc.</param>
        /// <param name="tangent">The tangent.</param>
        public override void GenerateMappingAt(Float3 position, Float3 normal, ref Float2 tc, ref Float3 tangent)
        {
            // Normal, position need to be transformed ito local space of the texture
            Float3 lposition = TexGenTransform.Transform(position);

            // Projects along local Y, so the local X and Z in [-1,1] become U and V in [0,1].
            tc = new Float2((lposition.X + 1.0f) * 0.5f, (lposition.Z + 1.0f) * 0.5f);
            // Crosses the transform's c column with the untransformed normal. A normal parallel to
            // that column gives a zero vector to normalize.
            tangent = Float3.Normalize(Float3.Cross(TexGenTransform.c, normal));
        }
        #endregion

        #region TextureCoordinateMapping Members

        /// <summary>
        /// Get the mapping mode index for this Texture Coordinate Generator. A Common concept in BluePrint engine.
        /// </summary>
        /// <param name="mesh"></param>
        public override TextureCoordinateGenerationEnum GetMaterialHashEnumerationType(IMesh mesh)
        {
            return TextureCoordinateGenerationEnum.Ortho;
        }
        #endregion
    }

    /// <summary>
    /// Defines a perspective mapping to a texture pattern.
    /// </summary>
    [Serializable]
    public class TextureCoordinateMappingPerspective : TextureCoordinateMapping
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingPerspective"/> class.
        /// </summary>
        public TextureCoordinateMappingPerspective()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingPerspective"/> class.
        /// </summary>
        /// <param name="texgenTransform">The texgen transform.</param>
        public TextureCoordinateMappingPerspective(Matrix44 texgenTransform)
        {
            this.texgenTransform = texgenTransform;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the texgen transform.
        /// </summary>
        /// <value>
        /// The texgen transform.
        /// </value>
        public Matrix44 TexgenTransform
        {
            get
            {
                return texgenTransform;
            }
            set
            {
                texgenTransform = value;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Defaults to identity, so a parameterless instance projects in mesh space.
        /// </summary>
        private Matrix44 texgenTransform = Matrix44.Identity;

        #endregion

        #region TextureCoordinateMapping Members

        /// <summary>
        /// Get the mapping mode index for this Texture Coordinate Generator. A Common concept in BluePrint engine.
        /// </summary>
        /// <param name="mesh"></param>
        public override TextureCoordinateGenerationEnum GetMaterialHashEnumerationType(IMesh mesh)
        {
            return TextureCoordinateGenerationEnum.Perspective;
        }

        /// <summary>
        /// Gets the number of components.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="tcc">The TCC.</param>
        /// <returns></returns>
        public override int GetNumberOfTextureCoordinateComponents(IMesh mesh, TextureCoordinateChannel tcc)
        {
            // Only two components are reported, even though GetMappingAt writes z and w as well.
            return 2;
        }

        /// <summary>
        /// Gets the mapping at the position, normal, index, and tcind of the mesh.
        /// </summary>
        /// <param name="vertexindex">Index of the vertex.</param>
        /// <param name="mesh">The mesh.</param>
        /// <param name="tcc">The TCC.</param>
        /// <param name="TextureCoordinate">The texture coordinate.</param>
        /// <param name="Tangent">The tangent.</param>
        /// <returns></returns>
        public override bool GetMappingAt(int vertexindex, IMesh mesh, TextureCoordinateChannel tcc, ref Float4 TextureCoordinate, ref Float3 Tangent)
        {
            #region Parameter Check

            // An out-of-range index returns false and leaves both outputs unchanged instead of
            // throwing. A negative index is not checked here.
            if (!mesh.HasVertices || mesh.Vertices.Count <= vertexindex)
                return false;

            #endregion

            Float3 p;
            p = mesh.Vertices[vertexindex];

            // A w of 1 makes the point pick up the transform's translation.
            Float4 homoCoordinate = texgenTransform.Transform(new Float4(p, 1));
            // Homogeneous projection divides by w. The result's w is reset to 1.
            TextureCoordinate = new Float4(homoCoordinate.ProjectHomogeneous(), 1);

            // Moves clip-space x from [-1,1] to [0,1].
            TextureCoordinate.x = TextureCoordinate.x * 0.5f + 0.5f;
            // Y is negated because texture V grows downward. Example: y=1 becomes 0 and y=-1
            // becomes 1.
            TextureCoordinate.y = TextureCoordinate.y * -0.5f + 0.5f;
            // z is remapped the same way as x, to [0,1].
            TextureCoordinate.z = TextureCoordinate.z * 0.5f + 0.5f;

            // Get the tangent -> Z direction of the texgen space
            Tangent = new Float3(texgenTransform.A);

            return true;
        }

        #endregion
    }

    /// <summary>
    /// Defines a procedural mapping for a 2D Texture.
    /// </summary>
    [Serializable]
    public abstract class TextureCoordinateMappingProcedural : TextureCoordinateMapping
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingProcedural"/> class.
        /// </summary>
        public TextureCoordinateMappingProcedural()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingProcedural"/> class.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public TextureCoordinateMappingProcedural(Matrix34 transform)
        {
            // Goes through the property so the cached inverse is computed along with it.
            this.TexGenTransform = transform;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the mapping at position, normal and transform.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="normal">The normal.</param>
        /// <param name="tc">The tc.</param>
        /// <param name="tangent">The tangent.</param>
        public abstract void GenerateMappingAt(Float3 position, Float3 normal, ref Float2 tc, ref Float3 tangent);

        #endregion

        #region Properties

        Matrix34 _texgenTransform = Matrix34.Identity;

        /// <summary>
        /// Cached so it is not recomputed on each use. It must stay paired with _texgenTransform,
        /// which is why both setters update both fields.
        /// </summary>
        Matrix34 _texgenTransformInverse = Matrix34.Identity;

        /// <summary>
        /// Gets/sets the texture transformation matrix.
        /// </summary>
        public Matrix34 TexGenTransform
        {
            get
            {
                return _texgenTransform;
            }
            set
            {
                _texgenTransform = value;
                // Every assignment inverts the matrix; a singular matrix depends on what Invert
                // does.
                _texgenTransformInverse = value.Invert();
            }
        }

        /// <summary>
        /// Gets the inverse texture transformation matrix.
        /// </summary>
        [XmlIgnore]
        public Matrix34 TexGenTransformInverse
        {
            get
            {
                return _texgenTransformInverse;
            }
            set
            {
                _texgenTransformInverse = value;
                // Setting the inverse rebuilds the forward matrix, which is the one that gets
                // XML-serialized.
                _texgenTransform = value.Invert();
            }
        }

        /// <summary>
        /// Gets the inverse transpose texture transformation matrix.
        /// </summary>
        [XmlIgnore]
        public Matrix34 TexGenTransformInverseTranspose
        {
            get
            {
                // Computes a fresh inverse instead of using the cached one.
                Matrix34 i = Matrix34.Transpose(_texgenTransform.Invert());
                // Clears translation, since this matrix only serves directions such as normals.
                i.d = Float3.Origin;
                return i;
            }
        }

        #endregion

        #region StaticMemberLibraryTextureCoordinateMapping Members

        /// <summary>
        /// Gets the number of components.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="tcc">The TCC.</param>
        /// <returns></returns>
        public override int GetNumberOfTextureCoordinateComponents(IMesh mesh, TextureCoordinateChannel tcc)
        {
            return 2;
        }

        /// <summary>
        /// Gets the mapping at the position, normal, index, and tcind of the mesh.
        /// </summary>
        public override bool GetMappingAt(int vertexindex, IMesh mesh, TextureCoordinateChannel tcc, ref Float4 textureCoordinate, ref Float3 tangent)
        {
            // Unlike the perspective mapping, the vertex index is not range-checked here, so a bad
            // index throws from the list.
            Float3 position = mesh.Vertices[vertexindex];
            Float3 normal = Float3.Origin;
            // Meshes without normals pass a zero normal. Box mapping then falls through to its
            // Z-face branch.
            if (mesh.HasNormals)
                normal = mesh.Normals[vertexindex];

            Float2 tc = Float2.Origin;
            GenerateMappingAt(position, normal, ref tc, ref tangent);
            // The 2D result is widened to z=0 and w=1.
            textureCoordinate = new Float4(tc, 0, 1);
            // Always returns true.
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Defines a radial centered mapping mode.
    /// </summary>
    [Serializable]
    public class TextureCoordinateMappingRadial : TextureCoordinateMappingProcedural
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingRadial"/> class.
        /// </summary>
        public TextureCoordinateMappingRadial()
            : base(Matrix34.Identity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingRadial"/> class.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public TextureCoordinateMappingRadial(Matrix34 transform)
            : base(transform)
        {
        }

        #endregion

        #region StaticMemberLibraryTextureCoordinateMappingProcedural Members

        /// <summary>
        /// Gets the mapping at position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="normal">The normal.</param>
        /// <param name="tc">The tc.</param>
        /// <param name="tangent">The tangent.</param>
        public override void GenerateMappingAt(Float3 position, Float3 normal, ref Float2 tc, ref Float3 tangent)
        {
            // Normal, position need to be transformed ito local space of the texture
            Float3 lposition = TexGenTransform.Transform(position);

            tc = Float2.Origin;
            tc.X = Float3.CalculateTheta(lposition) / (2.0f * (float)Math.PI) + 0.5f;
            tc.X = 1 - tc.X; // Flip the results since we expect the theta sweep always goes counterclockwise 
            // Y is cleared so the radius is measured in the XZ plane only.
            lposition.Y = 0;
            // V is the unnormalized distance from the local axis, so it is not limited to [0,1].
            tc.Y = lposition.Magnitude();
            tangent = Float3.Normalize(new Float3(lposition.Z, 0, -lposition.X));
        }
        #endregion

        #region TextureCoordinateMapping Members

        /// <summary>
        /// Get the mapping mode index for this Texture Coordinate Generator. A Common concept in BluePrint engine.
        /// </summary>
        /// <param name="mesh"></param>
        public override TextureCoordinateGenerationEnum GetMaterialHashEnumerationType(IMesh mesh)
        {
            return TextureCoordinateGenerationEnum.Radial;
        }
        #endregion
    }

    /// <summary>
    /// Defines a spherical mapping for texture coordinates on meshes.
    /// </summary>
    [Serializable()]
    public class TextureCoordinateMappingSphere : TextureCoordinateMappingProcedural
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingSphere"/> class.
        /// </summary>
        public TextureCoordinateMappingSphere()
            : base(Matrix34.Identity)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureCoordinateMappingSphere"/> class.
        /// </summary>
        /// <param name="transform">The transform.</param>
        public TextureCoordinateMappingSphere(Matrix34 transform)
            : base(transform)
        {
        }

        #endregion

        #region StaticMemberLibraryTextureCoordinateMappingProcedural Members

        /// <summary>
        /// Gets the mapping at position.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="normal">The normal.</param>
        /// <param name="tc">The tc.</param>
        /// <param name="tangent">The tangent.</param>
        public override void GenerateMappingAt(Float3 position, Float3 normal, ref Float2 tc, ref Float3 tangent)
        {
            // Normal, position need to be transformed ito local space of the texture
            Float3 lposition = TexGenTransform.Transform(position);

            tc = Float2.Origin;
            tc.X = Float3.CalculateTheta(lposition) / (2.0f * (float)Math.PI) + 0.5f;
            tc.X = 1 - tc.X; // Flip the results since we expect the theta sweep always goes counterclockwise 
            // The latitude angle is scaled by π and inverted so V runs downward. Assuming
            // CalculatePsi is in [-π/2,π/2], V falls in [0,1].
            tc.Y = 1 - (Float3.CalculatePsi(lposition) / (float)(Math.PI) + 0.5f);
            tangent = Float3.Normalize(new Float3(lposition.Z, 0, -lposition.X));
        }

        #endregion

        #region TextureCoordinateMapping Members

        /// <summary>
        /// Get the mapping mode index for this Texture Coordinate Generator. A Common concept in BluePrint engine.
        /// </summary>
        /// <param name="mesh"></param>
        public override TextureCoordinateGenerationEnum GetMaterialHashEnumerationType(IMesh mesh)
        {
            return TextureCoordinateGenerationEnum.Spherical;
        }
        #endregion
    }
}
