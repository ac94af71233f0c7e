/*
 * Maps one decal data model into renderer objects through transactions. CreateData names and
 * declares a coordinate source shader wired into a coordinate transform shader, then the decal,
 * its instance and one attach instance per projected part. The attachments dictionary links each
 * part to its attach instance name, and Attach, Detach, UpdateDecalVisibility, UpdateDecalLocation
 * and Destroy all work from it. The Update methods rely on the names, material data and container
 * that CreateData stores, so CreateData must run first. Destroy detaches every part before
 * deleting the four named objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    /// <summary>
    /// One decal object and its instance, placed by the decal's world matrix and projected through a coordinate
    /// source and transform shader pair. Each part the decal projects onto carries an attach instance of it,
    /// which undoes the part's own transform and is listed in the part's decals by the part's updater; on a
    /// pattern element the attach instance holds the decal object itself, placed in the element's space.
    /// </summary>
    public class DecalMapData : ANodeMapData, IDecalMapData
    {
        private static readonly ILog log = LogManager.GetLogger();
        private readonly IDocumentMapUpdater documentMapUpdater;
        /// <summary>
        /// Part to attach instance name; Attach and Detach are the only writers, so a part is a key
        /// exactly while its attach instance is declared and registered with its part updater.
        /// </summary>
        private readonly Dictionary<IPartInstanceDataModel, string> attachments = new Dictionary<IPartInstanceDataModel, string>();
        private IDecalMaterialMapData decalMaterialData;
        private IBaseDataModel instanceContainer;
        /// <summary>
        /// FunctionDecl of the source shader last declared, compared in UpdateUVProjection to
        /// decide whether the shader can be modified in place.
        /// </summary>
        private string coordinateSourceDecl;
        /// <summary>
        /// Drawn once in CreateData, so the decal instance and every pattern element attach
        /// instance carry the same label value.
        /// </summary>
        private int labelColor;

        public DecalMapData(ITransactor transactor, IUniqueNamer uniqueNamer, IDocumentMapUpdater documentMapUpdater)
            : base(transactor, uniqueNamer)
        {
            this.documentMapUpdater = documentMapUpdater;
        }

        public IDecalDataModel DecalDataModel { get; private set; }

        public string DecalName { get; private set; }

        public string InstanceName { get; private set; }

        public string CoordinateSourceName { get; private set; }

        public string CoordinateTransformName { get; private set; }

        /// <summary>
        /// The decal's part, then its other part variants when it projects onto several parts, then the
        /// pattern elements it is repeated on.
        /// </summary>
        public IEnumerable<IPartInstanceDataModel> AllParts
        {
            get
            {
                var parts = new List<IPartInstanceDataModel>();
                if (DecalDataModel.Part != null)
                {
                    parts.Add(DecalDataModel.Part);
                }

                if (DecalDataModel.EnableMultiplePartProjection && DecalDataModel.OtherPartVariants != null)
                {
                    parts.AddRange(DecalDataModel.OtherPartVariants.Where(p => p != null));
                }

                parts.AddRange(DecalDataModel.PatternedParts);
                // Distinct keeps the first occurrence, so with Part A and OtherPartVariants A and
                // B the result is A, B.
                return parts.Distinct();
            }
        }

        public bool CreateData(IDecalDataModel decal, IDecalMaterialMapData decalMaterialMapData, IBaseDataModel instanceContainer, ITransactionApi transactionApi)
        {
            DecalDataModel = decal;
            decalMaterialData = decalMaterialMapData;
            this.instanceContainer = instanceContainer;
            labelColor = LabelColorUniqueGenerator.NextLabelColor().ToInt();
            // Each name gets its own suffix and is made unique, so two decals sharing a name still
            // get distinct renderer names.
            DecalName = UniqueNamer.MakeUnique(decal.Name + "_decal");
            InstanceName = UniqueNamer.MakeUnique(decal.Name + "_decalinstance");
            CoordinateSourceName = UniqueNamer.MakeUnique(decal.Name + "_decalcoordsource");
            CoordinateTransformName = UniqueNamer.MakeUnique(decal.Name + "_decalcoordtrans");
            try
            {
                // Order matters: the decal refers to both shader names, the instance attaches
                // DecalName, and non-pattern attach instances attach InstanceName.
                DeclareProjection(transactionApi);
                transactionApi.DeclareDecal(DecalName, BuildDecal());
                transactionApi.DeclareInstance(InstanceName, BuildInstance());
                transactionApi.SetInstanceTransform(InstanceName, new InstanceTransform { Transform = DecalDataModel.GetMeshWorldMatrix() });
                Attach(transactionApi);
                // Runs after Attach so the attach instances just created are shown or hidden at
                // once.
                UpdateDecalVisibility();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception in the declare steps is logged at info level and reported as
                // false; the catch deletes nothing declared before the exception.
                log.Info("The decal " + decal.Name + " could not be mapped", ex);
                return false;
            }
        }

        public void UpdateDecal(ITransactionApi trans)
        {
            trans.ModifyDecal(DecalName, BuildDecal());
        }

        public void UpdateDecalLocation(ITransactionApi trans)
        {
            trans.SetInstanceTransform(InstanceName, new InstanceTransform { Transform = DecalDataModel.GetMeshWorldMatrix() });
            // Non-pattern attach instances hold only the inverse part matrix, so a decal move
            // changes nothing there; only pattern element attach instances carry
            // LocalSpaceProjection and need a new transform.
            foreach (var part in attachments.Keys.Where(IsPatternElement))
            {
                trans.SetInstanceTransform(attachments[part], new InstanceTransform { Transform = DecalDataModel.LocalSpaceProjection });
            }
        }

        /// <summary>
        /// A new kind of projection is a new source shader under a new name, so the decal is declared again to
        /// refer to it.
        /// </summary>
        public void UpdateUVProjection(ITransactionApi trans)
        {
            var mapping = GetCoordinateMapping();
            trans.ModifyShader(CoordinateTransformName, TextureLookupMapper.BuildCoordinateTransformShader(mapping, Matrix23.Identity, DecalDataModel.TextureOperations));
            var source = TextureLookupMapper.BuildCoordinateSourceShader(mapping);
            if (source.FunctionDecl == coordinateSourceDecl)
            {
                trans.ModifyShader(CoordinateSourceName, source);
                return;
            }

            // The transform shader is kept and only rewired, so its name and the decal's
            // ProjectionReference stay valid; UpdateDecal then points
            // CoordinateProjectionReference at the new source name.
            trans.Delete(CoordinateSourceName);
            CoordinateSourceName = UniqueNamer.MakeUnique(DecalDataModel.Name + "_decalcoordsource");
            trans.DeclareShader(CoordinateSourceName, source);
            trans.CreateShaderConnection(CoordinateSourceName, CoordinateTransformName, "coordinate");
            coordinateSourceDecl = source.FunctionDecl;
            UpdateDecal(trans);
        }

        public void UpdatePartTransform(ITransactionApi trans, IPartInstanceDataModel part)
        {
            string attachName;
            // Parts without an attachment are ignored, and pattern elements are skipped because
            // their transform is the decal's LocalSpaceProjection, not tied to the part's matrix.
            if (attachments.TryGetValue(part, out attachName) && !IsPatternElement(part))
            {
                // The inverse cancels the part's own transform; a part translated by (5, 0, 0)
                // gives an attach instance translated by (-5, 0, 0).
                trans.SetInstanceTransform(attachName, new InstanceTransform { Transform = part.GetMeshWorldMatrix().Invert() });
            }
        }

        public void UpdateAttachments()
        {
            // Attach runs in its own pushed transaction, ended when the using block disposes it.
            using (var trans = PushTransaction())
            {
                Attach(trans);
            }
        }

        /// <summary>
        /// An inactive decal is hidden on each of its parts.
        /// </summary>
        public void UpdateDecalVisibility()
        {
            foreach (var attachment in attachments)
            {
                var partUpdater = documentMapUpdater.FindPartMapUpdater(attachment.Key);
                if (DecalDataModel.Active)
                {
                    // A part without an updater is skipped by the null check and keeps its current
                    // state.
                    partUpdater?.ShowDecal(attachment.Value);
                }
                else
                {
                    partUpdater?.HideDecal(attachment.Value);
                }
            }
        }

        public override void Destroy(ITransactionApi trans)
        {
            // The keys are copied first because Detach removes entries, and changing a Dictionary
            // while enumerating it throws.
            foreach (var part in attachments.Keys.ToList())
            {
                Detach(part, trans);
            }

            // Deleted after the attach instances, which refer to InstanceName or DecalName.
            trans.Delete(InstanceName);
            trans.Delete(DecalName);
            trans.Delete(CoordinateSourceName);
            trans.Delete(CoordinateTransformName);
        }

        private void DeclareProjection(ITransactionApi trans)
        {
            var mapping = GetCoordinateMapping();
            var source = TextureLookupMapper.BuildCoordinateSourceShader(mapping);
            coordinateSourceDecl = source.FunctionDecl;
            trans.DeclareShader(CoordinateSourceName, source);
            trans.DeclareShader(CoordinateTransformName, TextureLookupMapper.BuildCoordinateTransformShader(mapping, Matrix23.Identity, DecalDataModel.TextureOperations));
            // The source shader feeds the transform shader's "coordinate" parameter;
            // UpdateUVProjection repeats this link whenever it replaces the source.
            trans.CreateShaderConnection(CoordinateSourceName, CoordinateTransformName, "coordinate");
        }

        /// <summary>
        /// The projection of the decal's coordinate mapping; a mesh lookup has none and uses the part's UVs.
        /// </summary>
        private TextureCoordinateMapping GetCoordinateMapping()
        {
            switch (DecalDataModel.DecalCoordinateMapping)
            {
                case TextureCoordinateGenerationEnum.Cylindrical:
                    // The height scale normalises the cylinder's axis; a height of 2 maps y = 2 to
                    // 1.
                    return new TextureCoordinateMappingCylinder(Matrix34.Scale(new Float3(1.0f, 1.0f / DecalDataModel.ProjectionMappingHeight, 1.0f)));
                case TextureCoordinateGenerationEnum.Spherical:
                    return new TextureCoordinateMappingSphere();
                case TextureCoordinateGenerationEnum.Boxmap:
                    return new TextureCoordinateMappingBox();
                case TextureCoordinateGenerationEnum.MeshLookupTC_0:
                    // The null mapping is handed on as is to both shader builders.
                    return null;
                default:
                    // Ortho and any value not listed above fall through to this case.
                    return new TextureCoordinateMappingOrtho();
            }
        }

        /// <summary>
        /// An orthographic decal reaches its projection depth along its axis; the others reach around the part.
        /// </summary>
        private Decal BuildDecal()
        {
            // An ortho decal's box spans x and z from -2 to 2 and y from minus to plus the
            // projection depth, so depth 0.5 gives y from -0.5 to 0.5; other mappings use a cube
            // from -100 to 100.
            var ortho = DecalDataModel.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho;
            // Faces maps Back to BackFace, FrontAndBack to Both and every other value to
            // FrontFace.
            var decal = new Decal
            {
                BoundsMin = ortho ? new Float3(-2, -DecalDataModel.MaximumProjectionDepth, -2) : new Float3(-100, -100, -100),
                BoundsMax = ortho ? new Float3(2, DecalDataModel.MaximumProjectionDepth, 2) : new Float3(100, 100, 100),
                UvBoundsMin = new Float3(0, 0, 0),
                UvBoundsMax = new Float3(1, 1, 1),
                Priority = DecalDataModel.SortIndex,
                TextureSpace = 0,
                ProjectionReference = CoordinateTransformName,
                CoordinateProjectionReference = CoordinateSourceName,
                Faces = DecalDataModel.DecalFacingType == DecalFaceType.Back ? Decal.DecalFaceTypes.BackFace
                    : DecalDataModel.DecalFacingType == DecalFaceType.FrontAndBack ? Decal.DecalFaceTypes.Both : Decal.DecalFaceTypes.FrontFace
            };
            decal.AssignAttribute("material", new Ref { Reference = decalMaterialData.MaterialName });
            return decal;
        }

        private Instance BuildInstance()
        {
            var instance = new Instance { Attached = DecalName };
            instance.AssignAttribute("label", labelColor);
            // "disable" is the inverse of Enabled, while "visible" is always true; visibility on
            // parts is handled through ShowDecal and HideDecal instead.
            instance.AssignAttribute("disable", !DecalDataModel.Enabled);
            instance.AssignAttribute("visible", true);
            return instance;
        }

        /// <summary>
        /// Detaches the decal from the parts it no longer projects onto and attaches it to the new ones; a part
        /// not mapped yet gets its updaters first.
        /// </summary>
        private void Attach(ITransactionApi trans)
        {
            // Built once so the Contains checks below test a fixed list instead of re-running
            // AllParts.
            var parts = AllParts.ToList();
            // Copied before the loop because Detach removes keys from attachments.
            foreach (var part in attachments.Keys.Where(p => !parts.Contains(p)).ToList())
            {
                Detach(part, trans);
            }

            foreach (var part in parts.Where(p => !attachments.ContainsKey(p)))
            {
                var partUpdater = documentMapUpdater.FindPartMapUpdater(part);
                if (partUpdater == null)
                {
                    // A missing transform updater is created under instanceContainer before the
                    // part updater, and both are started at once.
                    if (documentMapUpdater.FindTransformMapUpdater(part) == null)
                    {
                        documentMapUpdater.CreateTransformMapUpdater(part, instanceContainer, trans).StartMapping();
                    }

                    partUpdater = documentMapUpdater.CreatePartMapUpdater(part, trans);
                    partUpdater.StartMapping();
                }

                // The name joins the decal and part names and is made unique, so the same part
                // under two decals gets two attach instances.
                var attachName = UniqueNamer.MakeUnique(DecalDataModel.Name + "_on_" + part.Name);
                var patternElement = IsPatternElement(part);
                // A pattern element gets its own copy of the decal object with the same
                // attributes; other parts get a reference to the shared decal instance.
                trans.DeclareInstance(attachName, patternElement ? BuildInstance() : new Instance { Attached = InstanceName });
                trans.SetInstanceTransform(attachName, new InstanceTransform { Transform = patternElement ? DecalDataModel.LocalSpaceProjection : part.GetMeshWorldMatrix().Invert() });
                // Registers the attach name with the part updater, which UpdateDecalVisibility and
                // Detach later address by the same name.
                partUpdater.AddDecal(attachName);
                attachments.Add(part, attachName);
            }
        }

        private bool IsPatternElement(IPartInstanceDataModel part)
        {
            return DecalDataModel.PatternedParts.Contains(part);
        }

        private void Detach(IPartInstanceDataModel part, ITransactionApi trans)
        {
            // When the part updater is gone, RemoveDecal is skipped, but the attach instance is
            // still deleted and the key removed.
            documentMapUpdater.FindPartMapUpdater(part)?.RemoveDecal(attachments[part]);
            trans.Delete(attachments[part]);
            attachments.Remove(part);
        }
    }
}
