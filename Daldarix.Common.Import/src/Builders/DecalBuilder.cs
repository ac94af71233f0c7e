/*
 * Builds a decal data model from a scene node's decal data and the model instances it may project
 * onto. Part instances that have mesh construction info and share a scene node id with the decal's
 * mapped geometry nodes become candidates. The first candidate is the decal's part and the rest
 * become variants. Projection, coordinate mapping, texture operations and mask type are then
 * copied across, with each enum mapped to its data model counterpart.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Import.Utility;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.Import.Builders
{
  using Daldarix.Exchange.Scene.Types;

  [Obfuscation(Exclude = true)]
  public class DecalBuilder
  {
    public DecalDataModel BuildDecal(SceneNodeData sceneNodeData,
                                     IEnumerable<ModelInstanceDataModel> modelInstances)
    {
      DecalData decalData = sceneNodeData.DecalData;
      DecalDataModel decal = new()
      {
        Name = decalData.Name
      };

      // A hash set keeps a part instance from being counted twice when it appears under more than
      // one model instance.
      HashSet<IPartInstanceDataModel> candidateParts = [];

      foreach (IPartInstanceDataModel partInstance in
               modelInstances.SelectMany(m => m.Parts))
      {
        // Parts without an inventory part or mesh construction info are skipped, since only those
        // with a mesh can take the decal.
        if (partInstance.InventoryPart != null &&
            partInstance.InventoryPart.MeshConstructionInfo != null &&
            Enumerable.Any(partInstance.SceneNodeIds.Intersect(decalData.MappedGeometryNodes)))
        {
          candidateParts.Add(partInstance);
        }
      }

      // With no candidates the decal has no part, and projection and detached settings are left at
      // their defaults.
      if (candidateParts.Count > 0)
      {
        decal.Part = candidateParts.First();
        if (candidateParts.Count > 1)
        {
          decal.EnableMultiplePartProjection = true;
          foreach (IPartInstanceDataModel part in candidateParts.Skip(1))
          {
            decal.AddOtherPartVariant(part);
          }
        }

        decal.LocalSpaceProjection = ExchangeBasicTypesConverter.Convert(decalData.LocalSpaceProjection);
        // A detached decal also turns on multiple part projection, even when only one candidate
        // part was found.
        if (decalData.IsDetached == true)
        {
          decal.DetachedDecal = decalData.IsDetached;
          decal.EnableMultiplePartProjection = true;
        }
      }

      // The projection depth is always 100, whatever the decal data holds.
      decal.MaximumProjectionDepth = 100.0f;

      switch (decalData.ProceduralMapping)
      {
        case TextureData.ProceduralMappingType.Ortho:
          decal.DecalCoordinateMapping = TextureCoordinateGenerationEnum.Ortho;
          break;
        case TextureData.ProceduralMappingType.Box:
          decal.DecalCoordinateMapping = TextureCoordinateGenerationEnum.Boxmap;
          break;
        case TextureData.ProceduralMappingType.Cylinder:
          decal.DecalCoordinateMapping = TextureCoordinateGenerationEnum.Cylindrical;
          break;
        case TextureData.ProceduralMappingType.Sphere:
          decal.DecalCoordinateMapping = TextureCoordinateGenerationEnum.Spherical;
          break;
        case TextureData.ProceduralMappingType.Screen:
          decal.DecalCoordinateMapping = TextureCoordinateGenerationEnum.ScreenSpace;
          break;
        // Mapping types not listed here fall back to the mesh's first texture coordinate set.
        default:
          decal.DecalCoordinateMapping = TextureCoordinateGenerationEnum.MeshLookupTC_0;
          break;
      }

      // The edited operations are assigned back below, which keeps the changes whether the
      // property hands out a reference or a copy.
      TextureOperations textureOperations = decal.TextureOperations;
      textureOperations.ShiftS = decalData.ShiftS;
      textureOperations.ShiftT = decalData.ShiftT;
      textureOperations.TileS = decalData.TileS;
      textureOperations.TileT = decalData.TileT;
      textureOperations.PreScaleS = decalData.PreScaleS;
      textureOperations.PreScaleT = decalData.PreScaleT;
      textureOperations.FlipS = decalData.FlipS;
      textureOperations.FlipT = decalData.FlipT;
      textureOperations.Rotation = decalData.Rotation;

      // Only Baked and Interactive are mapped; any other UV transform leaves the current value in
      // place.
      if (decalData.UvTransform == TextureData.UvTransformType.Baked)
      {
        textureOperations.UvTransform = TextureOperations.UvTransformType.None;
      }
      else if (decalData.UvTransform == TextureData.UvTransformType.Interactive)
      {
        textureOperations.UvTransform = TextureOperations.UvTransformType.TextureTransform;
      }

      decal.TextureOperations = textureOperations;
      decal.ProjectionMappingHeight = decalData.ProjectionMappingHeight;
      // Any mask type not listed maps to None.
      decal.DecalImageMaskType = decalData.MaskType switch
      {
        DecalData.DecalMaskType.Alpha => Daldarix.Common.Base.Types.DecalMaskType.EmbeddedAlphaMask,
        DecalData.DecalMaskType.Luminance => Daldarix.Common.Base.Types.DecalMaskType.BrightnessAsOpacity,
        DecalData.DecalMaskType.Transparency => Daldarix.Common.Base.Types.DecalMaskType.AlphaMaskFromFile,
        _ => Daldarix.Common.Base.Types.DecalMaskType.None
      };

      return decal;
    }
  }
}
