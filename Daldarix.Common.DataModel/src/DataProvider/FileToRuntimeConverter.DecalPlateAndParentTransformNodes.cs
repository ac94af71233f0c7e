/*
 * Converts file-side nodes (decals, cut planes, background and foreground plates, parent
 * transforms and animation sets) into runtime data models. Each converter takes a node Guid,
 * returns null when the Guid is empty or missing from fileSubtree.NodeTable, and otherwise casts
 * the stored node to the type it expects. Every converter except the animation-set one stores its
 * result in runtimeTable under the node Guid, so later calls for the same node return the same
 * object. Decal conversion calls the material, part-instance and texture converters in turn and,
 * for files older than Version_26_02, derives the mask type from legacy fields. Parent transforms
 * are dispatched through ConvertNode and then read back from runtimeTable.
 */
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.Project.Types;
using Daldarix.ObjectPanarchy.Panarchy;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Daldarix.Common.DataModel.DataProvider
{
    public partial class FileToRuntimeConverter
    {
        /// <summary>
        /// Builds or fetches the runtime model for a decal node. A node that carries
        /// VideoTextureDecalData becomes a VideoTextureDataModel, returned through the
        /// DecalDataModel return type; any other decal node becomes a plain DecalDataModel. The
        /// cast to DecalNode throws InvalidCastException if the Guid names a node of another kind.
        /// </summary>
        internal DecalDataModel ConvertDecalNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                var decalNode = (DecalNode)fileSubtree.NodeTable[nodeId];
                
                // For a cached entry, the node's current VideoTextureDecalData decides which type
                // to cast to. If the cached object is not of that type, the as cast gives null
                // instead of throwing.
                if (runtimeTable.ContainsKey(nodeId))
                {
                    if (decalNode.VideoTextureDecalData is null)
                        return runtimeTable[nodeId] as DecalDataModel;
                    return runtimeTable[nodeId] as VideoTextureDataModel;
                }

                // Video decals copy the same decal settings as the still-image branch below, plus
                // the frame, size and timing fields from VideoTextureDecalData. Both branches
                // force DecalFacingType to FrontAndBack rather than copying it from the node.
                if (decalNode.VideoTextureDecalData != null)
                {//convert and add to the runtime table
                    VideoTextureDataModel newVideoDecalDataModel = new VideoTextureDataModel
                    {
                        Active = decalNode.Active,
                        Enabled = decalNode.Enabled,
                        Guid = decalNode.Guid,
                        Name = decalNode.Name,
                        FPS = decalNode.VideoTextureDecalData.FPS,
                        Duration = decalNode.VideoTextureDecalData.Duration,
                        Width = decalNode.VideoTextureDecalData.Width,
                        Height = decalNode.VideoTextureDecalData.Height,
                        IsImageSequence = decalNode.VideoTextureDecalData.IsImageSequence,
                        FramesTextureInfoDictionary = decalNode.VideoTextureDecalData.FramesTextureInfoDictionary,                        

                        BumpMapDecal = decalNode.BumpMapDecal,
                        DetachedDecal = decalNode.DetachedDecal,
                        EnableMultiplePartProjection = decalNode.EnableMultiplePartProjection,
                        EnableAutomaticReprojection = decalNode.EnableAutomaticReprojection,
                        LocalSpaceProjection = decalNode.LocalSpaceProjection,
                        MaximumProjectionDepth = decalNode.MaximumProjectionDepth,
                        ProjectThroughSurfaces = decalNode.ProjectThroughSurfaces,
                        ShowDecalTexture = decalNode.ShowDecalTexture,
                        EnableDecalAppearance = decalNode.EnableDecalAppearance,
                        InvertTransparencyTexture = decalNode.InvertTransparencyTexture,
                        SortIndex = decalNode.SortIndex,
                        TextureOperations = decalNode.TextureOperations,
                        Winding = decalNode.Winding,
                        DecalCoordinateMapping = decalNode.DecalCoordinateMapping,
                        ProjectionMappingHeight = decalNode.ProjectionMappingHeight,
                        Opacity = decalNode.Opacity,
                        IsBeingSimulated = decalNode.IsBeingSimulated,
                        IsLocked = decalNode.IsLocked,
                        DecalImageMaskType = decalNode.DecalImageMaskType,
                        LockDecalAspectRatio = decalNode.LockDecalAspectRatio,
                        PlanarMappingInfo = decalNode.PlanarMappingInfo,
                        SphericalMappingInfo = decalNode.SphericalMappingInfo,
                        CylindricalMappingInfo = decalNode.CylindricalMappingInfo,
                        UVMappingInfo = decalNode.UVMappingInfo,
                        DecalFacingType = DecalFaceType.FrontAndBack
                    };

                    // An image-sequence decal reads its frames from a folder on disk, while a
                    // video decal only records the path of a single video file.
                    if (decalNode.VideoTextureDecalData.IsImageSequence)
                    {
                        // Only files with these extensions count as frames. The comparison ignores
                        // case, so ".PNG" or ".Jpg" files are also included.
                        string[] decalSupportedExtensions = new string[16]
                        {
                            ".psd",
                            ".bmp",
                            ".dds",
                            ".gif",
                            ".hdr",
                            ".jpeg",
                            ".jpg",
                            ".png",
                            ".exr",
                            ".tga",
                            ".tiff",
                            ".tif",
                            ".sgi",
                            ".rgb",
                            ".rgba",
                            ".bw"
                        };

                        // The folder is named after the decal Guid in its default hyphenated form.
                        // For a storePath of C:\Store this gives
                        // C:\Store\Assets\VideoTextures\ImageSequences\ followed by the Guid text.
                        newVideoDecalDataModel.FramesLocation = storePath + "\\Assets" + "\\VideoTextures" + "\\ImageSequences" + @"\" + newVideoDecalDataModel.Guid.ToString();
                        // When the folder does not exist, Files is left as the initializer left it
                        // and no exception is raised.
                        if (Directory.Exists(newVideoDecalDataModel.FramesLocation))
                        {
                            // GetFiles lists only the folder's top level, so frames in subfolders
                            // are not picked up. Files whose extension is not in the list above,
                            // or that have no extension, are dropped.
                            newVideoDecalDataModel.Files = Directory.GetFiles(newVideoDecalDataModel.FramesLocation)
                                .Where(
                                    file => decalSupportedExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)
                                    )
                                .ToArray();

                            // Directory.GetFiles does not guarantee any order, so the frame order
                            // comes entirely from this in-place sort with
                            // GenericAlphaNumericComparer.
                            Array.Sort(newVideoDecalDataModel.Files, new GenericAlphaNumericComparer<string>());
                        }
                    }
                    else
                    {
                        // The extension is stored separately because the path below appends it
                        // directly.
                        newVideoDecalDataModel.VideoExtension = decalNode.VideoTextureDecalData.VideoExtension;
                        // No separator is inserted before the extension. An extension of ".mp4"
                        // therefore yields ...\Videos\ followed by the Guid text and ".mp4", so
                        // the stored extension must include its dot.
                        newVideoDecalDataModel.VideoLocation = storePath + "\\Assets" + "\\VideoTextures" + "\\Videos" + @"\" + newVideoDecalDataModel.Guid.ToString() + newVideoDecalDataModel.VideoExtension;
                    }

                    // An empty Guid means "not set", so Material stays unassigned. A set Guid goes
                    // through ConvertMaterialNode, which can return an already cached model.
                    if (decalNode.MaterialGuid != Guid.Empty)
                    {
                        newVideoDecalDataModel.Material = ConvertMaterialNode(decalNode.MaterialGuid);
                    }
                    // The main part the decal projects onto is converted the same way. A Guid that
                    // is missing from the node table leaves Part null.
                    if (decalNode.PartVariantGuid != Guid.Empty)
                    {
                        newVideoDecalDataModel.Part = ConvertPartInstanceVariantNode(decalNode.PartVariantGuid);
                    }
                    // A null list is skipped. Extra part variants whose conversion returns null,
                    // for example those with an empty or unknown Guid, are dropped rather than
                    // added as null.
                    if (decalNode.OtherPartVariantNodeGuidList != null)
                        foreach (Guid partGuid in decalNode.OtherPartVariantNodeGuidList)
                        {
                            PartInstanceDataModel partInstance = ConvertPartInstanceVariantNode(partGuid);
                            if (partInstance != null)
                                newVideoDecalDataModel.AddOtherPartVariant(partInstance);
                        }
                    // The texture must be converted before the legacy mask logic below, because
                    // that logic calls HasTransparency on the converted texture.
                    if (decalNode.TextureGuid != Guid.Empty)
                    {
                        newVideoDecalDataModel.Texture = ConvertTextureNode(decalNode.TextureGuid);
                    }
                    // When a transparency texture is present, it is converted whatever the file
                    // version is.
                    if (decalNode.TransparencyTextureGuid != Guid.Empty)
                    {
                        newVideoDecalDataModel.TransparencyTexture = ConvertTextureNode(decalNode.TransparencyTextureGuid);

                        // In files older than Version_26_02, a separate transparency texture
                        // overrides the mask type copied from the node with AlphaMaskFromFile.
                        if (FileVersionBeingConverted < Project.ProjectProvider.ConstProject.Version_26_02)
                        {
                            newVideoDecalDataModel.DecalImageMaskType = DecalMaskType.AlphaMaskFromFile;
                        }
                    }
                    // For older files without a transparency texture, the mask type is derived in
                    // priority order: the luminance flag wins, then an embedded alpha in the main
                    // texture. Unlike the still-image branch, there is no final else here, so when
                    // neither applies the value copied from the node is kept.
                    if (decalNode.TransparencyTextureGuid == Guid.Empty && FileVersionBeingConverted < Project.ProjectProvider.ConstProject.Version_26_02)
                    {
                        if (decalNode.UseLuminanceAsAlpha)
                            newVideoDecalDataModel.DecalImageMaskType = DecalMaskType.BrightnessAsOpacity;
                        else if (newVideoDecalDataModel.Texture != null && newVideoDecalDataModel.Texture.HasTransparency(String.Empty))
                            newVideoDecalDataModel.DecalImageMaskType = DecalMaskType.EmbeddedAlphaMask;
                    }

                    // The model is added only after all nested conversions have run.
                    // Dictionary.Add throws if an entry for nodeId already exists by then.
                    runtimeTable.Add(nodeId, newVideoDecalDataModel);

                    // The model is read back from the table instead of returning the local
                    // variable, so the caller receives the cached instance.
                    return runtimeTable[nodeId] as VideoTextureDataModel ;
                }
                else
                {//convert and add to the runtime table

                    // A still-image decal copies the same decal settings as the video branch,
                    // without the video and frame fields.
                    DecalDataModel newDecalDataModel = new DecalDataModel
                    {
                        Active = decalNode.Active,
                        Enabled = decalNode.Enabled,
                        Guid = decalNode.Guid,
                        Name = decalNode.Name,
                        BumpMapDecal = decalNode.BumpMapDecal,
                        DetachedDecal = decalNode.DetachedDecal,
                        EnableMultiplePartProjection = decalNode.EnableMultiplePartProjection,
                        EnableAutomaticReprojection = decalNode.EnableAutomaticReprojection,
                        LocalSpaceProjection = decalNode.LocalSpaceProjection,
                        MaximumProjectionDepth = decalNode.MaximumProjectionDepth,
                        ProjectThroughSurfaces = decalNode.ProjectThroughSurfaces,
                        ShowDecalTexture = decalNode.ShowDecalTexture,
                        EnableDecalAppearance = decalNode.EnableDecalAppearance,
                        InvertTransparencyTexture = decalNode.InvertTransparencyTexture,
                        SortIndex = decalNode.SortIndex,
                        TextureOperations = decalNode.TextureOperations,
                        Winding = decalNode.Winding,
                        DecalCoordinateMapping = decalNode.DecalCoordinateMapping,
                        ProjectionMappingHeight = decalNode.ProjectionMappingHeight,
                        Opacity = decalNode.Opacity,
                        IsBeingSimulated = decalNode.IsBeingSimulated,
                        IsLocked = decalNode.IsLocked,
                        DecalImageMaskType = decalNode.DecalImageMaskType,
                        LockDecalAspectRatio = decalNode.LockDecalAspectRatio,
                        PlanarMappingInfo = decalNode.PlanarMappingInfo,
                        SphericalMappingInfo = decalNode.SphericalMappingInfo,
                        CylindricalMappingInfo = decalNode.CylindricalMappingInfo,
                        UVMappingInfo = decalNode.UVMappingInfo,
                        DecalFacingType = DecalFaceType.FrontAndBack
                    };
                    // The linked material, parts and textures are resolved in the same order and
                    // with the same empty-Guid checks as in the video branch.
                    if (decalNode.MaterialGuid != Guid.Empty)
                    {
                        newDecalDataModel.Material = ConvertMaterialNode(decalNode.MaterialGuid);
                    }
                    if (decalNode.PartVariantGuid != Guid.Empty)
                    {
                        newDecalDataModel.Part = ConvertPartInstanceVariantNode(decalNode.PartVariantGuid);
                    }
                    // Null results from ConvertPartInstanceVariantNode are skipped, so
                    // OtherPartVariants only holds converted parts.
                    if (decalNode.OtherPartVariantNodeGuidList != null)
                        foreach (Guid partGuid in decalNode.OtherPartVariantNodeGuidList)
                        {
                            PartInstanceDataModel partInstance = ConvertPartInstanceVariantNode(partGuid);
                            if (partInstance != null)
                                newDecalDataModel.AddOtherPartVariant(partInstance);
                        }
                    if (decalNode.TextureGuid != Guid.Empty)
                    {
                        newDecalDataModel.Texture = ConvertTextureNode(decalNode.TextureGuid);
                    }
                    // For older files, a separate transparency texture forces AlphaMaskFromFile,
                    // overriding the copied mask type.
                    if (decalNode.TransparencyTextureGuid != Guid.Empty)
                    {
                        newDecalDataModel.TransparencyTexture = ConvertTextureNode(decalNode.TransparencyTextureGuid);                        

                        if (FileVersionBeingConverted < Project.ProjectProvider.ConstProject.Version_26_02)
                        {
                            newDecalDataModel.DecalImageMaskType = DecalMaskType.AlphaMaskFromFile;
                        }
                    }
                    // For files older than Version_26_02 with no transparency texture, exactly one
                    // mask type is chosen. For example, UseLuminanceAsAlpha false and a texture
                    // without transparency ends in None.
                    if (decalNode.TransparencyTextureGuid == Guid.Empty && FileVersionBeingConverted < Project.ProjectProvider.ConstProject.Version_26_02)
                    {
                        if (decalNode.UseLuminanceAsAlpha)
                            newDecalDataModel.DecalImageMaskType = DecalMaskType.BrightnessAsOpacity;
                        else if (newDecalDataModel.Texture != null && newDecalDataModel.Texture.HasTransparency(String.Empty))
                            newDecalDataModel.DecalImageMaskType = DecalMaskType.EmbeddedAlphaMask;
                        else
                            newDecalDataModel.DecalImageMaskType = DecalMaskType.None;
                    }

                    // The entry is cached so that later lookups of this decal reuse the same
                    // model.
                    runtimeTable.Add(nodeId, newDecalDataModel);

                    return runtimeTable[nodeId] as DecalDataModel;
                }

            }
            return null;
        }

        /// <summary>
        /// Converts a cut-plane node once and caches it. The cast throws if the Guid names a node
        /// of another kind.
        /// </summary>
        internal CutPlaneDataModel ConvertCutPlaneNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                CutPlaneNode cutPlaneNode = (CutPlaneNode)fileSubtree.NodeTable[nodeId];
                // The converted fields come from the node on the first call only. Later calls
                // return the cached model, even if the node has changed since then.
                if (!runtimeTable.ContainsKey(nodeId))
                {//convert and add to the runtime table
                    CutPlaneDataModel newCutPlaneDataModel = new CutPlaneDataModel
                    {
                        Active = cutPlaneNode.Active,
                        Enabled = cutPlaneNode.Enabled,
                        Guid = cutPlaneNode.Guid,
                        Name = cutPlaneNode.Name,

                        CapEnabled = cutPlaneNode.CapEnabled,
                        CapColor = cutPlaneNode.CapColor,
                        IsBeingSimulated = cutPlaneNode.IsBeingSimulated,
                        IsLocked = cutPlaneNode.IsLocked,
                        InstantaneousRotation = cutPlaneNode.InstantaneousRotation,
                        InstantaneousVelocity = cutPlaneNode.InstantaneousVelocity,
                        MeshOffset = cutPlaneNode.MeshOffset,
                        ParentTransformType = cutPlaneNode.ParentTransformType,
                        Position = cutPlaneNode.Position
                    };
                    runtimeTable.Add(nodeId, newCutPlaneDataModel);
                }
                // The as cast returns null if another converter stored a different model type
                // under this Guid.
                return runtimeTable[nodeId] as CutPlaneDataModel;
            }
            return null;
        }

        /// <summary>
        /// Converts a background-plate node using the same lookup, cast and cache pattern. Only
        /// activity, scale, fill, name, texture operations and live-update settings are copied.
        /// </summary>
        internal BackgroundPlateDataModel ConvertBackgroundPlateNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                BackgroundPlateNode backgroundPlateNode = (BackgroundPlateNode)fileSubtree.NodeTable[nodeId];
                // Nothing is converted when an entry for this Guid already exists.
                if (!runtimeTable.ContainsKey(nodeId))
                {//convert and add to the runtime table
                    BackgroundPlateDataModel newBackgroundPlateDataModel = new BackgroundPlateDataModel
                    {
                        Active = backgroundPlateNode.Active,
                        Guid = backgroundPlateNode.Guid,
                        BackplateScale = backgroundPlateNode.BackplateScale,
                        FillBackground = backgroundPlateNode.FillBackground,
                        Name = backgroundPlateNode.Name,
                        TextureOperations = backgroundPlateNode.TextureOperations,
                        CanBeLiveUpdated = backgroundPlateNode.CanBeLiveUpdated
                    };
                    runtimeTable.Add(nodeId, newBackgroundPlateDataModel);
                }
                return runtimeTable[nodeId] as BackgroundPlateDataModel;
            }
            return null;
        }

        /// <summary>
        /// Converts a foreground plate using the same cache pattern. The stored node is cast to the
        /// IForegroundPlateDataModel interface, so any node type implementing it is accepted.
        /// </summary>
        internal ForegroundPlateDataModel ConvertForegroundPlateNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast throws InvalidCastException if the stored node does not implement
                // IForegroundPlateDataModel.
                IForegroundPlateDataModel foregroundPlateNode = (IForegroundPlateDataModel)fileSubtree.NodeTable[nodeId];
                if (!runtimeTable.ContainsKey(nodeId))
                {//convert and add to the runtime table
                    ForegroundPlateDataModel newForegroundPlateDataModel = new ForegroundPlateDataModel
                    {
                        Active = foregroundPlateNode.Active,
                        Guid = foregroundPlateNode.Guid,
                        FrontplateScale = foregroundPlateNode.FrontplateScale,
                        Name = foregroundPlateNode.Name,
                        TextureOperations = foregroundPlateNode.TextureOperations
                    };
                    runtimeTable.Add(nodeId, newForegroundPlateDataModel);
                }
                return runtimeTable[nodeId] as ForegroundPlateDataModel;
            }
            return null;
        }

        /// <summary>
        /// Resolves the node that an object's transform is parented to. The result is typed as
        /// PositionableDataModel, whichever concrete converter produced it.
        /// </summary>
        internal PositionableDataModel ConvertParentTransformNode(Guid parentTransformGuid)
        {
            if (parentTransformGuid != Guid.Empty && fileSubtree.NodeTable.ContainsKey(parentTransformGuid))
            {
                // On a cache miss, the conversion is delegated to ConvertNode and its return value
                // is ignored.
                if (!runtimeTable.ContainsKey(parentTransformGuid))
                {//convert and add to the runtime table

                    var parentTransformNode = fileSubtree.NodeTable[parentTransformGuid];
                    // ConvertNode throws ApplicationException for nodes that are not model
                    // instances, part instance variants or cameras.
                    ConvertNode(parentTransformNode);
                }
                // The result is read back from runtimeTable, so this relies on the delegated
                // converter having stored its model under the same Guid. If it did not, the
                // indexer throws KeyNotFoundException.
                return runtimeTable[parentTransformGuid] as PositionableDataModel;
            }
            return null;
        }

        /// <summary>
        /// Dispatches a node to its type-specific converter by testing its runtime type. Only model
        /// instances, part instance variants and cameras are handled.
        /// </summary>
        internal IBaseDataModel ConvertNode(IBaseNode baseNode)
        {
            // The checks run in this order, so a node type that matches more than one test is
            // converted by the first matching branch.
            if (baseNode is ModelInstanceNode)
            {
                return ConvertModelInstanceNode(((ModelInstanceNode)baseNode).Guid);
            }
            if (baseNode is PartInstanceVariantNode)
            {
                return ConvertPartInstanceVariantNode(((PartInstanceVariantNode)baseNode).Guid);
            }
            if (baseNode is CameraNode)
            {
                return ConvertCameraNode(((CameraNode)baseNode).Guid);
            }            

            // The message names parent transforms because this method's only caller in this
            // partial class passes a parent transform node.
            throw new ApplicationException("ParentTransformNode is not expected type.");
        }

        /// <summary>
        /// Builds an animation-set model and its child animations. Unlike the other converters, it
        /// does not use runtimeTable, so each call returns a new AnimationSetDataModel.
        /// </summary>
        internal IAnimationSetDataModel ConvertAnimationSetNode(Guid nodeId)
        {
            if (nodeId != Guid.Empty && fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast throws if the Guid names a node that is not an AnimationSetNode.
                var animationSetNode = (AnimationSetNode)fileSubtree.NodeTable[nodeId];
                var animationSet = new AnimationSetDataModel
                {
                    Active = animationSetNode.Active,
                    AutomaticallySetDurationToLastKeyframeTime = animationSetNode.AutomaticallySetDurationToLastKeyframeTime,
                    DefaultFramesPerSecond = animationSetNode.DefaultFramesPerSecond,
                    Duration = animationSetNode.Duration,
                    Name = animationSetNode.Name,
                    Guid = animationSetNode.Guid
                };

                // Each child is converted by its Guid, and the foreach throws if a child is not a
                // BaseNode.
                foreach (BaseNode animationSetChildNode in animationSetNode.ChildNodes)
                {
                    var animationDataModel = ConvertAnimationNode(animationSetChildNode.Guid);
                    // Children for which ConvertAnimationNode returns null are left out, so the
                    // Animations list can be shorter than ChildNodes.
                    if (animationDataModel != null)
                    {
                        animationSet.Animations.Add(animationDataModel);
                    }
                }

                return animationSet;
            }
            return null;
        }
    }
}
