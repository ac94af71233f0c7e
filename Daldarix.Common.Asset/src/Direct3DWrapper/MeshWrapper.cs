/*
 * Wraps one mesh object together with per-asset settings (symmetry, forced planarity,
 * texture-coordinate mappings) and facts about whether the source mesh is closed or planar. The
 * mesh arrives through one of the Initialize methods or through a mesh operation. Most paths that
 * replace or edit it call OnAssetUpdated, which rebuilds the face-color lookup and notifies
 * AssetUpdated listeners. The texture-coordinate queries treat the mesh's own channels, an
 * optional atlas channel and the settings' generated mapping channels as one combined index space.
 * Clone copies the settings and source metadata, and can either share the mesh instance or copy
 * it.
 */
namespace Daldarix.Common.Asset.Direct3DWrapper
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Daldarix.Common.Base.GeometryMath;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Graphics.Interfaces.Draw;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.Common.Interfaces.Framework;
    using Daldarix.Common.Interfaces.Progress;
    using System.ComponentModel;
    using System.IO;
    using System.Collections.Generic;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Graphics.Direct3DWrapper;
    using System.Xml.Serialization;

    /// <summary>
    /// A Wrapper for a <c>Mesh</c> for use for Direct3DRenderer.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeshWrapper : IMeshWrapper
    {
        /// <summary>
        /// Generated per instance and exposed without a setter, so only Clone can give another
        /// wrapper the same value.
        /// </summary>
        private Guid guid = Guid.NewGuid();

        /// <summary>
        /// Holds the user-facing options; most public properties read and write straight through to
        /// it, and ApplyMeshSettings copies values into it rather than replacing the object.
        /// </summary>
        private MeshSettings settings = new MeshSettings();

        /// <summary>
        /// Stores the mesh data.
        /// </summary>
        [NonSerialized] private IMesh mesh = null;
        /// <summary>
        /// Set only by the InitializeDirectMesh overload that takes flags and by the procedural
        /// initializers; the other loading paths leave the previous value in place.
        /// </summary>
        private bool isMeshClosed;
        private bool sourceMeshPlanarity;
        /// <summary>
        /// Only meaningful while sourceMeshPlanarity is true, which is the case in which
        /// IsMeshPlanar hands it out.
        /// </summary>
        private Plane sourceMeshPlane;


        /// <summary>
        /// The Asset Updated event, for when some sort of change occurs to teh asset.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler AssetUpdated;

        /// <summary>
        /// Raised from Dispose after the mesh reference has been cleared.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler AssetDisposed;

        /// <summary>
        /// Gets the Mesh.
        /// </summary>
        [XmlIgnore]
        public IMesh Mesh
        {
            get
            {
               return mesh;
            }
        }

        /// <summary>
        /// Gets a unique <c>Guid</c> for this object.
        /// </summary>
        public Guid Guid
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return guid;
            }
        }

        /// <summary>
        /// Gets the Bounding Box for this mesh.
        /// </summary>
        [XmlIgnore]
        public AxisAlignedBoundingBox BoundingBox
        {
            get
            {
                if (mesh != null)
                {
                    // With ForceSymmetry on, the mesh's box is mirrored through the symmetric
                    // plane, rebuilt as an axis-aligned box and unioned with the original, so the
                    // result covers the mesh and its mirror image. For example, a box spanning x
                    // from 1 to 3 mirrored through the plane x = 0 gives x from -3 to 3.
                    if (settings.ForceSymmetry)
                    {
                        AxisAlignedBoundingBox bb = new OrientedBox(mesh.BoundingBox, settings.ForcedSymmetricPlane.BuildFlipMatrix()).GetBoundingBox();
                        bb.Union(mesh.BoundingBox);
                        return bb;
                    }
                    return mesh.BoundingBox;
                }
                // Without a mesh, a degenerate box at the origin is returned instead of null.
                return new AxisAlignedBoundingBox(Float3.Origin, Float3.Origin);
            }
        }

        /// <summary>
        /// Concrete-typed view of the mapping set, used by XML serialization under the element name
        /// TextureCoordinateMappingSet; the getter casts, so the stored set must be of this
        /// concrete type.
        /// </summary>
        [XmlElement("TextureCoordinateMappingSet")]
        public TextureCoordinateMappingSet __TextureCoordinateMappingSet
        {
            get
            {
                return (TextureCoordinateMappingSet)settings.TextureCoordinateMappingSet;
            }
            set
            {
                settings.TextureCoordinateMappingSet = value;
            }
        }

        /// <summary>
        /// Interface view of the same set, excluded from XML so the set is written only once.
        /// </summary>
        [XmlIgnore]
        public ITextureCoordinateMappingSet TextureCoordinateMappingSet
        {
            get
            {
                return settings.ITextureCoordinateMappingSet;
            }
            set
            {
                settings.ITextureCoordinateMappingSet = value;
            }
        }

        /// <summary>
        /// Gets and Sets whether the mesh is forced to be planar.
        /// </summary>
        public bool ForcePlanar
        {
            get
            {
                return settings.ForcePlanar;
            }

            set
            {
                settings.ForcePlanar = value;
                if (mesh != null)
                {
                    // Seeds ForcedPlane from the first normal and first vertex only when a loaded
                    // mesh has both and no plane exists yet. An existing plane is kept, and with
                    // no mesh loaded ForcedPlane stays as it was.
                    if (mesh.HasVertices && mesh.HasNormals && settings.ForcedPlane == null)
                        settings.ForcedPlane = Plane.FromNormalAndPoint(mesh.Normals[0], mesh.Vertices[0]);
                }
            }
        }

        /// <summary>
        /// Gets and Sets the forced plane.
        /// </summary>
        public Plane ForcedPlane
        {
            get
            {
                return settings.ForcedPlane;
            }

            set
            {
                settings.ForcedPlane = value;
            }
        }

        /// <summary>
        /// Read by BoundingBox and IsMeshPlanar; changing it raises no AssetUpdated.
        /// </summary>
        public bool ForceSymmetry
        {
            get
            {
                return settings.ForceSymmetry;
            }

            set
            {
                settings.ForceSymmetry = value;
            }
        }

        public Plane ForcedSymmetricPlane
        {
            get
            {
                return settings.ForcedSymmetricPlane;
            }

            set
            {
                settings.ForcedSymmetricPlane = value;
            }
        }

        /// <summary>
        /// Gets and Sets the SourceMeshPlanarity.
        /// </summary>
        public bool SourceMeshPlanarity
        {
            get
            {
                return sourceMeshPlanarity;
            }

            set
            {
                sourceMeshPlanarity = value;
            }
        }


        /// <summary>
        /// Returns the live settings object rather than a copy, so changes made through it skip the
        /// ForcedPlane seeding done in the ForcePlanar setter.
        /// </summary>
        public IMeshSettings MeshSettings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// Creates a dictionary which is associate with Faces  colors to their index.
        /// </summary>
        [XmlIgnore]
        public Dictionary<Color4, int> FacesColorToIndexMap { get; private set; } = new Dictionary<Color4, int>();


        public bool IsMeshClosed
        {
            get
            {
                return isMeshClosed;
            }
        }


        public MeshWrapper()
        {
        }


        /// <summary>
        /// Loads and initializes this wrapper to load file.
        /// </summary>
        /// <param name="filename"></param>
        public void InitializeFromFile(string filename)
        {
            // Replaces the mesh but leaves the closure and source-planarity values from any
            // earlier initialization untouched.
            mesh = MeshIO.ReadMesh(filename);
            OnAssetUpdated();
        }

        public void InitializeFromResource(Assembly sourceAssembly, string resourcename)
        {
            // A missing assembly and a missing resource both throw ApplicationException naming the
            // resource.
            if (sourceAssembly == null)
                throw new ApplicationException("Failed to load Assembly for Resource Mesh '" + resourcename + "'.");
            Stream fileStream = sourceAssembly.GetManifestResourceStream(resourcename);
            if (fileStream == null)
                throw new ApplicationException("Failed to load resource mesh '" + resourcename + "'.");

            // The extension check is case-insensitive, so a name ending in .LUXT also goes to the
            // LuxT reader; every other name goes through MeshIO's stream reader.
            if (resourcename.ToLowerInvariant().EndsWith(".luxt"))
                mesh = MeshLuxtReadOperations.ReadMeshLuxT(fileStream);
            else
                mesh = MeshIO.ReadMesh(fileStream);

            OnAssetUpdated();
        }

        /// <summary>
        /// Loads and initializes this wrapper to load from a direct mesh source.
        /// </summary>
        /// <param name="inmesh"></param>
        public void InitializeDirectMesh(IMesh inmesh)
        {
            // This overload keeps the previous closure and planarity values; the four-argument
            // overload sets them together with the mesh.
            this.mesh = inmesh;
            OnAssetUpdated();
        }

        public void InitializeDirectMesh(IMesh inmesh, bool meshIsClosed, bool meshIsPlanar, Plane meshPlane)
        {
            this.mesh = inmesh;
            this.isMeshClosed = meshIsClosed;
            this.sourceMeshPlanarity = meshIsPlanar;
            this.sourceMeshPlane = meshPlane;
            OnAssetUpdated();
        }
        /// <summary>
        /// Loads and initializes this wrapper to procedural source.
        /// </summary>
        public void InitializeProceduralMesh(ProceduralMeshType type, IProceduralMeshData data)
        {
            this.mesh = ProceduralMeshCreator.GenerateProcedural(type, data);
            // The out parameter writes straight into sourceMeshPlane, whose value is only read
            // while the returned planarity flag is true.
            this.sourceMeshPlanarity = ProceduralMeshCreator.DeterminePlanarityFromProceduralInitialization(type, data, out this.sourceMeshPlane);
            this.isMeshClosed = ProceduralMeshCreator.DetermineMeshClosureFromProceduralInitialization(type, data);
            OnAssetUpdated();
        }

        public void InitializeProceduralMesh(ProceduralMeshType type, IProceduralMeshData data, bool genAtlas)
        {
            this.mesh = ProceduralMeshCreator.GenerateProcedural(type, data);
            // An atlas is added only when requested and the generated mesh lacks one. Planarity
            // and closure are still derived from type and data, not from the atlased mesh.
            if (genAtlas && !mesh.HasAtlas)
                this.mesh = MeshAtlasCalculator.GenerateAtlasMeshFor(mesh, null);
            this.sourceMeshPlanarity = ProceduralMeshCreator.DeterminePlanarityFromProceduralInitialization(type, data, out this.sourceMeshPlane);
            this.isMeshClosed = ProceduralMeshCreator.DetermineMeshClosureFromProceduralInitialization(type, data);
            OnAssetUpdated();
        }



        /// <summary>
        /// Releases the memory stored for the mesh, if any.
        /// </summary>
        public void ReleaseMesh()
        {
            // Drops the reference without raising AssetUpdated or clearing FacesColorToIndexMap,
            // so listeners and the face map still reflect the released mesh.
            mesh = null;
        }


        public void ApplyMeshSettings(IMeshSettings newSettings)
        {
            this.settings.ForceSymmetry = newSettings.ForceSymmetry;
            this.settings.ForcedSymmetricPlane = newSettings.ForcedSymmetricPlane;
            this.settings.ForcePlanar = newSettings.ForcePlanar;
            this.settings.ForcedPlane = newSettings.ForcedPlane;
            this.settings.IgnoreSourceMeshPlanarity = newSettings.IgnoreSourceMeshPlanarity;
            // The incoming mapping set is cloned so later edits to newSettings do not reach this
            // wrapper; the cast requires the set to implement ICloneable.
            this.settings.ITextureCoordinateMappingSet = (ITextureCoordinateMappingSet)((ICloneable)newSettings.ITextureCoordinateMappingSet).Clone();
                

            // The UvSet at CurrentUvSetIndex decides how existing coordinates are routed; modes
            // other than ExistingUvs change nothing here.
            UvSet uvset = newSettings.UvSets[newSettings.CurrentUvSetIndex];

            switch (uvset.UvMode)
            {
                case UvMode.ExistingUvs:

                    // A mesh without any coordinates falls back to a generated mapping, added to
                    // all channels: the diffuse channel's mapping if one exists, otherwise a new
                    // box mapping.
                    if (!mesh.HasAnyTextureCoordinates)
                    {
                        TextureCoordinateMapping tcm = this.settings.ITextureCoordinateMappingSet[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel];
                        if (tcm == null)
                            tcm = new TextureCoordinateMappingBox();

                        this.settings.ITextureCoordinateMappingSet.AddMappingToAllChannels(tcm, false);
                        break;
                    }

                    // When the chosen source channel exists, every TextureCoordinateChannel is
                    // pointed at it; an out-of-range channel leaves the assignments as they were.
                    // Neither branch raises AssetUpdated.
                    if (uvset.Channel < mesh.TextureCoordinates.NumberOfChannels)
                    {
                        foreach (TextureCoordinateChannel tcc in Enum.GetValues(typeof(TextureCoordinateChannel)))
                            mesh.TextureCoordinates.AssignDataToChannel(tcc, uvset.Channel);
                    }
                    break;
                    
            }
        }

        public void ApplyMeshOperations(IMeshOperations meshOperations)
        {
            if (this.mesh != null)
            {
                // AssetUpdated fires only when the operations return a different instance, so
                // edits made in place on the same object raise no event.
                var oldmesh = this.mesh;
                this.mesh = meshOperations.ApplyOperationsToMesh(oldmesh);
                if (!ReferenceEquals(oldmesh, this.mesh))
                    OnAssetUpdated();
            }
        }

        /// <summary>
        /// Checks if this object has a Mesh.
        /// </summary>
        /// <returns></returns>
        public bool HasMesh()
        {
            return (mesh != null);
        }

        public bool CanGenerateSemantic(MeshComponent usage, int index)
        {
            // Checks run in order. First comes data already in the mesh. Next, for
            // TextureCoordinate, a generated mapping channel at that index counts (two mapping
            // channels allow indices 0 and 1). Finally, ambient-occlusion data makes Color
            // generatable.
            if (IncludesSemantic(usage))
                return true;
            // Check wrappers UV sets
            if (usage == MeshComponent.TextureCoordinate && TextureCoordinateMappingSet.NumberOfChannels > index)
            {
                return true;
            }


            if (usage == MeshComponent.Color && TextureCoordinateMappingSet.HasChannelData(TextureCoordinateChannel.AmbientOcclusion))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Checks if the mesh is flat, and outputs the plane if possible.
        /// </summary>
        /// <param name="plane"></param>
        /// <returns></returns>
        public bool IsMeshPlanar(ref Plane plane)
        {
            bool retValue = false;
            // The forced plane is copied field by field into the caller's plane. If the source
            // mesh is also planar and not ignored, the source plane then overwrites it, so source
            // planarity takes precedence.
            if (settings.ForcePlanar)
            {
                plane.Normal = settings.ForcedPlane.Normal;
                plane.Distance = settings.ForcedPlane.Distance;
                retValue = true;
            }

            if (sourceMeshPlanarity && !settings.IgnoreSourceMeshPlanarity)
            {
                plane = sourceMeshPlane;
                retValue = true;
            }

            // Mirroring keeps a planar mesh in its plane only when the plane's normal is
            // perpendicular to the symmetry normal. Normal (0,0,1) with symmetry normal (1,0,0)
            // gives a dot of 0 and stays planar; symmetry normal (0,0,1) gives 1, and the result
            // becomes false even though the plane argument was already written.
            if (settings.ForceSymmetry && retValue)
            {
                if (Math.Abs(Float3.Dot(plane.Normal, settings.ForcedSymmetricPlane.Normal)) > 0.0001f)
                    retValue = false;
            }
            return retValue;
        }

        internal bool IncludesSemantic(MeshComponent semantic)
        {
            // Without a mesh nothing counts as included, so CanGenerateSemantic falls through to
            // its mapping-set checks.
            if (!HasMesh())
                return false;
            return MeshOperator.IncludesSemantic(mesh, semantic);
        }

        public int GetPrimitiveCount()
        {
            // Zero when no mesh is loaded.
            return (mesh != null) ? mesh.PrimitiveCount : 0;
        }

        /// <summary>
        /// Gets the source channel for the specific mesh texture channel.
        /// </summary>
        /// <param name="tcc"></param>
        /// <returns></returns>
        public int GetTextureCoordinateSourceChannel(TextureCoordinateChannel tcc)
        {

            // Combined indices cover the mesh's own channels first, then one atlas channel if
            // present, then the mapping set's channels. A mapped alternate is shifted past the
            // first two groups: with 2 mesh channels, an atlas and alternate 1, the result is 1 +
            // 2 + 1 = 4. Otherwise the mesh's own channel assignment is returned. A mesh must be
            // loaded.
            if (settings.TextureCoordinateMappingSet.TryGetChannelData(tcc, out int alternatechannel))
            {
                return alternatechannel + mesh.TextureCoordinates.NumberOfChannels + (mesh.HasAtlas ? 1 : 0);
            }
            return mesh.TextureCoordinates.GetDataChannel(tcc);
        }

        public int GetNumberOfTextureCoordinateChannels()
        {
            // Total size of the combined index space, for example 2 mesh channels + 1 atlas + 3
            // mappings = 6.
            return mesh.TextureCoordinates.NumberOfChannels + (mesh.HasAtlas ? 1 : 0) + TextureCoordinateMappingSet.NumberOfChannels;
        }

        public TextureCoordinateMapping GetTextureCoordinateMapping(int channel)
        {
            // Indices below the mesh-plus-atlas count have no mapping and yield null. Higher
            // indices are rebased, so index 3 with 2 mesh channels and an atlas asks the set for
            // its channel 0.
            if (channel >= mesh.TextureCoordinates.NumberOfChannels + (mesh.HasAtlas ? 1 : 0))
            {
                return TextureCoordinateMappingSet.GetChannel(channel - mesh.TextureCoordinates.NumberOfChannels - (mesh.HasAtlas ? 1 : 0));
            }
            else
            {
                return null;
            }
        }

        public TextureCoordinateGenerationEnum GetTextureCoordinateGenerationEnum(TextureCoordinateChannel textureCoordinateChannel)
        {
            // Resolves the semantic channel to a combined index first, so mapped channels report a
            // generation kind and mesh channels report lookups.
            return GetTextureCoordinateGenerationEnum(GetTextureCoordinateSourceChannel(textureCoordinateChannel));
        }

        public TextureCoordinateGenerationEnum GetTextureCoordinateGenerationEnum(int textureChannel)
        {
            if (textureChannel >= mesh.TextureCoordinates.NumberOfChannels + (mesh.HasAtlas ? 1 : 0))
            {
                var channel = TextureCoordinateMappingSet.GetChannel(textureChannel - mesh.TextureCoordinates.NumberOfChannels - (mesh.HasAtlas ? 1 : 0));
                // A missing mapping reports None; otherwise the mapping reports its own generation
                // kind for this mesh.
                return (channel != null) ? channel.GetMaterialHashEnumerationType(mesh) : TextureCoordinateGenerationEnum.None;
            }
            else
            {
                // Only combined indices 0 to 3 have lookup values; any higher mesh or atlas index,
                // such as an atlas at index 4, yields None.
                switch (textureChannel)
                {
                    case 0: return TextureCoordinateGenerationEnum.MeshLookupTC_0;
                    case 1: return TextureCoordinateGenerationEnum.MeshLookupTC_1;
                    case 2: return TextureCoordinateGenerationEnum.MeshLookupTC_2;
                    case 3: return TextureCoordinateGenerationEnum.MeshLookupTC_3;
                    default:
                        return TextureCoordinateGenerationEnum.None;
                }
            }
        }

        /// <summary>
        /// Operation
        /// </summary>
        /// <param name="progressState"></param>
        public void BuildNormals(IProgressState progressState)
        {
            if (mesh == null)
                return;
            // Uses a fixed crease angle of 0.4, whereas BuildFacetedNormals lets the caller choose
            // the angle; the mesh is changed in place.
            MeshOperator.BuildFacetedNormals(mesh, 0.4f, false);
            OnAssetUpdated();
        }

        /// <summary>
        /// Operation.
        /// </summary>
        public void BuildTangents()
        {
            if (mesh == null)
                return;

            // Tangents are derived from UVs, so a mesh without coordinates or faces is skipped, as
            // is one that already has tangents. The event fires only if the builder reports
            // success.
            if (mesh.HasAnyTextureCoordinates && !mesh.HasTangents && mesh.HasAnyFaces)
            {
                if (MeshOperator.BuildTangentsFromUVs(mesh))
                    OnAssetUpdated();
            }
        }

        /// <summary>
        /// Operation.
        /// </summary>
        /// <param name="creaseangle"></param>
        /// <param name="progressState"></param>
        public void BuildFacetedNormals(float creaseangle, IProgressState progressState)
        {
            if (mesh == null)
                return;
            MeshOperator.BuildFacetedNormals(mesh, creaseangle, false);
            OnAssetUpdated();
        }

        public void CollapseFacetedVertices(IProgressState progressState)
        {
            if (mesh == null)
                return;
            // Unlike the flip and normal operations, this returns a new mesh, which replaces the
            // stored one.
            mesh = MeshOperator.CollapseFacetedVertices(mesh);
            OnAssetUpdated();
        }

        /// <summary>
        /// Operation.
        /// </summary>
        /// <param name="progressState"></param>
        public void FlipAllFaces(IProgressState progressState)
        {
            if (mesh == null)
                return;
            MeshOperator.FlipAllFaces(mesh);
            OnAssetUpdated();
        }

        public void FlipAllFacesAndNormals(IProgressState progressState)
        {
            if (mesh == null)
                return;
            MeshOperator.FlipAllFacesAndNormals(mesh);
            OnAssetUpdated();
        }

        /// <summary>
        /// Operation.
        /// </summary>
        /// <param name="mapping"></param>
        /// <param name="progressState"></param>
        /// <param name="removeBakedMapping"></param>
        public void BuildTextureCoordinates(TextureCoordinateMapping mapping, IProgressState progressState, bool removeBakedMapping)
        {
            // The update fires before the mapping is optionally removed from the set, so listeners
            // still see the mapping present during notification, and the removal raises no further
            // event.
            MeshOperator.BuildTextureCoordinates(mesh, mapping);
            OnAssetUpdated();
            if (removeBakedMapping)
                TextureCoordinateMappingSet.RemoveMapping(mapping);
        }

        public void BuildAtlasCoordinates(IDeviceContext deviceContext, IProgressState progressState)
        {
            throw new ApplicationException("Atlas Coordinate construction method is no longer valid after Device data management rework. Since this code was no longer in active use, it has been disabled.");
        }

        protected void OnAssetUpdated()
        {
            // Cleared and rebuilt on every update so that face i is keyed by the color
            // Color4.IndexToColor returns for i; Dictionary.Add throws if two indices produce the
            // same color.
            FacesColorToIndexMap.Clear();
            if (mesh?.Faces != null && mesh.Faces.Any())
            {
                for (int i = 0; i < mesh.Faces.Count; i++)
                    FacesColorToIndexMap.Add(Color4.IndexToColor(i), i);
            }

            if (AssetUpdated != null)
                AssetUpdated(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return "Mesh";
        }
        #region IDisposable
        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. The first call clears the mesh and raises AssetDisposed
            // whether or not disposing is true.
            if (_disposed) return;

            mesh = null;
            AssetDisposed?.Invoke(this, EventArgs.Empty);

            _disposed = true;
        }
        #endregion

        public object Clone()
        {
            // The parameterless clone deep-copies the mesh, which must implement ICloneable, and
            // keeps the Guid.
            return this.Clone(changeHandleGuid: false, cloneMesh: true);
        }

        public IMeshWrapper Clone(bool changeHandleGuid,  bool cloneMesh)
        {
            var meshWrapper = new MeshWrapper();

            // With cloneMesh false, both wrappers hold the same mesh instance, so in-place
            // operations on one show in the other.
            if (cloneMesh)
            {
                meshWrapper.mesh = (IMesh)((ICloneable)mesh).Clone();
            }
            else
            {
                meshWrapper.mesh = mesh;
            }

            // The Guid is kept unless changeHandleGuid is set. Closure, source planarity and its
            // plane are copied.
            meshWrapper.guid = guid;
            if (changeHandleGuid)
                meshWrapper.guid = Guid.NewGuid();
            // Settings are cloned so the two wrappers change independently. The face map is copied
            // into a new dictionary, and event subscribers are not carried over.
            meshWrapper.settings = settings.Clone() as MeshSettings;

            meshWrapper.isMeshClosed = isMeshClosed;
            meshWrapper.sourceMeshPlanarity = sourceMeshPlanarity;
            meshWrapper.sourceMeshPlane = sourceMeshPlane;
            meshWrapper.FacesColorToIndexMap = new Dictionary<Color4, int>(FacesColorToIndexMap);
            return meshWrapper;
        }
    }


}
