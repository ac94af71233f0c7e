/*
 * Holds the settings of a decal node: texture, transparency, material and part-variant references,
 * along with projection, mapping and appearance options. The projection frame lives in a single
 * Matrix34 field. LocalSpaceProjection, Position and the four axis properties all read and write
 * that field, so a change through any of them shows through the others. GetAllReferencedNodes and
 * ChangeGuidReference cover the same Guid references, so callers can list the nodes this decal
 * depends on and then remap them. The constructor's defaults give a visible, front-facing, fully
 * opaque decal with orthographic coordinate mapping and automatic reprojection.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Project.Nodes {
     [Serializable]
     [System.Reflection.Obfuscation(Exclude=true)]
     public class DecalNode : PositionableNode {
          public DecalNode() {
               // The decal can be moved, rotated and scaled like other positionable nodes.
               this.IsMovable   = true;
               this.IsRotatable = true;
               this.IsScalable  = true;

               // Only this list is created here. AnimationNodeGuidList stays null until it is
               // assigned, which is why both reference methods check both lists for null.
               this.OtherPartVariantNodeGuidList = new GuidList();

               TextureOperations = new TextureOperations();

               TextureOperations.EnableTextureModulation = true;
               this.ShowDecalTexture                   = true;
               this.EnableDecalAppearance              = true;
               this.MaximumProjectionDepth             = 0.1f;
               this.Winding                            = Winding.Clockwise;
               this.DecalCoordinateMapping             = TextureCoordinateGenerationEnum.Ortho;
               this.EnableAutomaticReprojection        = true;
               this.ProjectionMappingHeight            = 1.0f;
               this.Opacity                            = 1.0f;
               this.LockDecalAspectRatio               = false;
               this.DecalImageMaskType                 = DecalMaskType.EmbeddedAlphaMask;
               this.DecalFacingType                    = DecalFaceType.Front;
          }

          //
          // Public API
          //

          public GuidList AnimationNodeGuidList { get; set; }

          /// <summary>
          /// XmlSerializer ignores this property, as it does Position. The same matrix still
          /// reaches XML through the four Float3 axis properties below, which carry no such
          /// attribute.
          /// </summary>
          [System.Xml.Serialization.XmlIgnore]
          public Matrix34 LocalSpaceProjection {
               get {
                    return this.localSpaceProjection;
               }

               set
               {
                    this.localSpaceProjection = value;
               }
          }

          public TextureOperations TextureOperations { get; set; }

          public Guid TextureGuid { get; set; }
          public Guid TransparencyTextureGuid { get; set; }
          public bool InvertTransparencyTexture { get; set; }

          public Guid PartVariantGuid { get; set; }

          public GuidList OtherPartVariantNodeGuidList { get; set; }

          public Boolean EnableMultiplePartProjection { get; set; }
          public Boolean EnableAutomaticReprojection  { get; set; }

          public Guid MaterialGuid { get; set; }

          /// <summary>
          /// These four properties are views of localSpaceProjection: A is the tangent, B the
          /// normal, C the binormal and D the center. Setting one rewrites only that member of the
          /// shared matrix.
          /// </summary>
          public Float3 LocalSpaceCenterOfProjection {
               get {
                    return this.localSpaceProjection.D;
               }
               set {
                    this.localSpaceProjection.D = value;
               }
          }

          public Float3 LocalSpaceNormalOfProjection {
               get {
                    return this.localSpaceProjection.B;
               }
               set {
                    this.localSpaceProjection.B = value;
               }
          }

          public Float3 LocalSpaceTangentOfProjection {
               get {
                    return this.localSpaceProjection.A;
               }
               set {
                    this.localSpaceProjection.A = value;
               }
          }

          public Float3 LocalSpaceBinormalOfProjection {
               get {
                    return this.localSpaceProjection.C;
               }
               set {
                    this.localSpaceProjection.C = value;
               }
          }

          public TextureCoordinateGenerationEnum DecalCoordinateMapping { get; set; }

          public Single ProjectionMappingHeight { get; set; }

          public Boolean ShowDecalTexture { get; set; }
          public Boolean BumpMapDecal { get; set; }
          public Boolean EnableDecalAppearance { get; set; }

          public Single MaximumProjectionDepth { get; set; }

          public Boolean UseLuminanceAsAlpha { get; set; }

          public Boolean DetachedDecal { get; set; }
          public Boolean ProjectThroughSurfaces {get; set; }

          public Winding Winding { get; set; }

          public Single Opacity  { get; set; }
          public DecalMaskType DecalImageMaskType { get; set; }

          public Boolean         LockDecalAspectRatio { get; set; }
          public MappingInfo     PlanarMappingInfo { get; set; }
          public MappingInfo     SphericalMappingInfo { get; set; }
          public MappingInfo     CylindricalMappingInfo { get; set; }
          public MappingInfo     UVMappingInfo { get; set; }

          public DecalFaceType     DecalFacingType { get; set; }

          //
          // Private section.
          //
          private Matrix34       localSpaceProjection = Matrix34.Identity;

          /// <summary>
          /// Overriding Position with the projection matrix means that moving, rotating or scaling
          /// the node through the base Position changes the decal's projection frame directly.
          /// </summary>
          [System.Xml.Serialization.XmlIgnore]
          public override Matrix34 Position {
               get {
                    return this.localSpaceProjection;
               }

               set {
                    this.localSpaceProjection = value;
               }
          }

          public VideoTextureDecalData VideoTextureDecalData { get; set; }

          /// <summary>
          /// The five single references, including the inherited ParentTransformGuid, are added
          /// without checking whether they are set. The result therefore always has at least five
          /// entries and may contain duplicates, for example when the texture and transparency
          /// texture share a Guid.
          /// </summary>
          public override IList<Guid> GetAllReferencedNodes() {
               List<Guid> allReferencedNodes = new List<Guid>();

               allReferencedNodes.Add(this.TextureGuid);
               allReferencedNodes.Add(this.TransparencyTextureGuid);
               allReferencedNodes.Add(this.PartVariantGuid);
               allReferencedNodes.Add(this.MaterialGuid);
               allReferencedNodes.Add(this.ParentTransformGuid);

               // Entries are copied one by one here and added with AddRange below. Either way, the
               // caller receives a new list rather than the node's own lists.
               if (this.OtherPartVariantNodeGuidList != null) {
                    foreach (Guid guid in this.OtherPartVariantNodeGuidList) {
                         allReferencedNodes.Add(guid);
                    }
               }

               if (this.AnimationNodeGuidList != null) {
                    allReferencedNodes.AddRange(this.AnimationNodeGuidList);
               }

               return allReferencedNodes;
          }

          /// <summary>
          /// Each single field is checked on its own, so a Guid used in several fields, say as both
          /// TextureGuid and TransparencyTextureGuid, is replaced in all of them in one call.
          /// </summary>
          public override void ChangeGuidReference(Guid oldGuid, Guid newGuid) {
               // Update Texture Node Guid
               if (this.TextureGuid == oldGuid) {
                    this.TextureGuid = newGuid;
               }
               // Update TransparencyTexture Node Guid
               if(this.TransparencyTextureGuid == oldGuid) {
                    this.TransparencyTextureGuid = newGuid;
               }
               // Update Part Variant Node Guid
               if(this.PartVariantGuid == oldGuid) {
                    this.PartVariantGuid = newGuid;
               }
               // Update Material Node Guid
               if(this.MaterialGuid == oldGuid) {
                    this.MaterialGuid = newGuid;
               }
               // Update Parent Transform Node Guid
               if(this.ParentTransformGuid == oldGuid) {
                    this.ParentTransformGuid = newGuid;
               }
               //update OtherPartVariantNodesGuidList
               if (this.OtherPartVariantNodeGuidList != null &&
                  this.OtherPartVariantNodeGuidList.Contains(oldGuid)) {
                    this.OtherPartVariantNodeGuidList.Remove(oldGuid);
                    this.OtherPartVariantNodeGuidList.Add(newGuid);
               }

               // The break stops after the first match, so only the first occurrence is replaced.
               // For example, [X, Y, X] with oldGuid X becomes [newGuid, Y, X].
               if (this.AnimationNodeGuidList != null) {
                    for (var i = 0; i < this.AnimationNodeGuidList.Count; i++) {
                         if (this.AnimationNodeGuidList[i] == oldGuid) {
                              this.AnimationNodeGuidList[i] = newGuid;
                              break;
                         }
                    }
               }
          }
     }
}
