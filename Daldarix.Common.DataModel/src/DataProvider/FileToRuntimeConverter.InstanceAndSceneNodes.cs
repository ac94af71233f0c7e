/*
 * Turns file-format scene nodes held in fileSubtree.NodeTable into runtime data model objects,
 * keyed by Guid in runtimeTable. Every Convert method here follows one path: it rejects
 * Guid.Empty, looks the id up in the file node table, and casts the node to the expected file
 * type. It builds the runtime object by copying properties only when runtimeTable has no entry
 * yet, then returns the cached entry. runtimeTable therefore acts as a cache shared by all these
 * methods, so a second call for the same id returns the object built by the first call. An empty
 * or unknown id yields null.
 */
namespace Daldarix.Common.DataModel.DataProvider;

using System;
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Base;
using Daldarix.Common.Project.Nodes;
using Daldarix.Common.Project.Types;

public partial class FileToRuntimeConverter
{
    /// <summary>
    /// Returns the runtime model for a patterned model instance node, creating it on first request.
    /// A second call with the same id returns the very same object rather than a fresh copy.
    /// </summary>
    internal PatternedModelInstanceDm? ConvertPatternedModelInstanceNode(Guid nodeId)
    {
        // Guid.Empty is treated as "no node" and goes straight to the null return without reading
        // either table.
        if (nodeId != Guid.Empty)
        {
            // Presence is checked first so an unknown id falls through to the final null return
            // instead of reaching the indexer below.
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The direct cast throws InvalidCastException when the id belongs to a node of
                // another type, so callers must pass an id they know is a patterned model
                // instance.
                var fileNode = (PatternedModelInstanceNode)this.fileSubtree.NodeTable[nodeId];
                // Only the first call for an id builds an object. Later calls skip to the lookup,
                // so edits made to the returned runtime object persist across calls, and edits
                // made to the file node afterwards are not picked up.
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    // Opacity lands in TrueOpacity and UntransformedPosition in
                    // UnTransformedPosition; other members share names. TurntableParentGuid and
                    // SourceModelGuid are copied as stored, and no other Convert method is called
                    // for them here.
                    var runtimeNode = new PatternedModelInstanceDm
                    {
                        Active = fileNode.Active,
                        Enabled = fileNode.Enabled,
                        Guid = fileNode.Guid,
                        GroundShadowIntensity = fileNode.GroundShadowIntensity,
                        GroundShadowQuality = fileNode.GroundShadowQuality,
                        GroundShadowScale = fileNode.GroundShadowScale,
                        InstantaneousRotation = fileNode.InstantaneousRotation,
                        InstantaneousVelocity = fileNode.InstantaneousVelocity,
                        IsBeingSimulated = fileNode.IsBeingSimulated,
                        IsLocked = fileNode.IsLocked,
                        IsTurntable = fileNode.IsTurntable,
                        TurntableParentGuid = fileNode.TurntableParentGuid,
                        LocalLightingAndReflection = fileNode.LocalLightingAndReflection,
                        ReflectInOtherModels = fileNode.ReflectInOtherModels,
                        MeshOffset = fileNode.MeshOffset,
                        ModelDrawState = fileNode.ModelDrawState,
                        Name = fileNode.Name,
                        ParentTransformType = fileNode.ParentTransformType,
                        Position = fileNode.Position,
                        DefaultPhysSimStateCarPos = fileNode.DefaultPhysSimStateCarPos,
                        ShowInEnvironmentPassesOnly = fileNode.ShowInEnvironmentPassesOnly,
                        UserPhysics = fileNode.UserPhysics,
                        ImportSettings = fileNode.ImportSettings,
                        TrueOpacity = fileNode.Opacity,
                        UnTransformedPosition = fileNode.UntransformedPosition,
                        SourceModelGuid = fileNode.SourceModelGuid
                    };
                    // Stored under the requested id, the same key the return below reads, so the
                    // lookup after this branch always finds an entry.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // The as operator yields null rather than throwing when the entry under this id is
                // a different runtime type, for example one created earlier by another Convert
                // method for the same Guid.
                return this.runtimeTable[nodeId] as PatternedModelInstanceDm;
            }
        }

        // Reached for Guid.Empty or for an id absent from the file node table.
        return null;
    }

    /// <summary>
    /// Same lookup-or-create flow for a pattern instance node. It differs from its siblings in how
    /// it copies pattern data and in how it casts the result.
    /// </summary>
    internal PatternInstanceDm? ConvertPatternInstanceNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // Throws InvalidCastException when the node under this id is not a
                // PatternInstanceNode.
                var fileNode = (PatternInstanceNode)this.fileSubtree.NodeTable[nodeId];
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    // Copies a smaller set than the patterned model instance: no shadow, physics,
                    // turntable or import settings, and Opacity maps to Opacity here. PatternData
                    // receives the result of Clone() cast to APatternData rather than the file
                    // node's own reference. A Clone that returns some other type would therefore
                    // throw here.
                    var runtimeNode = new PatternInstanceDm
                    {
                        Active = fileNode.Active,
                        Enabled = fileNode.Enabled,
                        Guid = fileNode.Guid,
                        InstantaneousRotation = fileNode.InstantaneousRotation,
                        InstantaneousVelocity = fileNode.InstantaneousVelocity,
                        IsBeingSimulated = fileNode.IsBeingSimulated,
                        IsLocked = fileNode.IsLocked,
                        MeshOffset = fileNode.MeshOffset,
                        Name = fileNode.Name,
                        ParentTransformType = fileNode.ParentTransformType,
                        Position = fileNode.Position,
                        ShowInEnvironmentPassesOnly = fileNode.ShowInEnvironmentPassesOnly,
                        Opacity = fileNode.Opacity,
                        ModelCount = fileNode.ModelCount,
                        PatternData = (APatternData)fileNode.PatternData.Clone()
                    };

                    // Added under nodeId, so the indexer on the return line finds it on this and
                    // every later call.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // This is a direct cast, unlike the as used by the other methods. An entry of
                // another runtime type under this id throws InvalidCastException instead of
                // producing null.
                return (PatternInstanceDm)this.runtimeTable[nodeId];
            }
        }

        return null;
    }

    /// <summary>
    /// Converts a part instance variant node into a PartInstanceDataModel using the shared cache
    /// pattern. A null result means the id was empty or unknown, or that the cached entry is not a
    /// PartInstanceDataModel.
    /// </summary>
    internal PartInstanceDataModel? ConvertPartInstanceVariantNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast requires the node under this id to be a PartInstanceVariantNode.
                var fileNode = (PartInstanceVariantNode)this.fileSubtree.NodeTable[nodeId];
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    // Carries visibility, ground-shadow casting, joint type, corner rounding, user
                    // material and physics position. It also copies all four shadow-catcher
                    // values, whether or not IsShadowCatcher is set.
                    var runtimeNode = new PartInstanceDataModel
                    {
                        Active = fileNode.Active,
                        Enabled = fileNode.Enabled,
                        Guid = fileNode.Guid,
                        Name = fileNode.Name,
                        CastsGroundShadows = fileNode.CastsGroundShadows,
                        ShowInEnvironmentPassesOnly = fileNode.ShowInEnvironmentPassesOnly,
                        Visible = fileNode.Visible,
                        InstantaneousRotation = fileNode.InstantaneousRotation,
                        InstantaneousVelocity = fileNode.InstantaneousVelocity,
                        IsLocked = fileNode.IsLocked,
                        JointType = fileNode.JointType,
                        MeshOffset = fileNode.MeshOffset,
                        ParentTransformType = fileNode.ParentTransformType,
                        Position = fileNode.Position,
                        DefaultPhysSimStateCarPartPos = fileNode.DefaultPhysSimStateCarPartPos,
                        CornerRounding = fileNode.CornerRounding,
                        UserPhysics = fileNode.UserPhysics,
                        UserAppliedMaterial = fileNode.UserAppliedMaterial,
                        Opacity = fileNode.Opacity,
                        IsShadowCatcher = fileNode.IsShadowCatcher,
                        ShadowCatcherIntensity = fileNode.ShadowCatcherIntensity,
                        ShadowCatcherReflection = fileNode.ShadowCatcherReflection,
                        ShadowCatcherRoughness = fileNode.ShadowCatcherRoughness,
                    };

                    // Keyed by nodeId so repeated requests return this instance.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // A cached entry of another runtime type under this id makes this return null.
                return this.runtimeTable[nodeId] as PartInstanceDataModel;
            }
        }

        return null;
    }

    /// <summary>
    /// Converts a physics point node, copying only identity, lock state and transform data into the
    /// runtime model.
    /// </summary>
    internal PhysicsPointDataModel? ConvertPhysicsPointNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast requires the node under this id to be a PhysicsPointNode.
                var fileNode = (PhysicsPointNode)this.fileSubtree.NodeTable[nodeId];
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    // Position, rotation, velocity, mesh offset and parent transform type are
                    // copied. No Visible or Opacity values are read here.
                    var runtimeNode = new PhysicsPointDataModel
                    {
                        Active = fileNode.Active,
                        Enabled = fileNode.Enabled,
                        Guid = fileNode.Guid,
                        Name = fileNode.Name,
                        InstantaneousRotation = fileNode.InstantaneousRotation,
                        InstantaneousVelocity = fileNode.InstantaneousVelocity,
                        IsLocked = fileNode.IsLocked,
                        MeshOffset = fileNode.MeshOffset,
                        ParentTransformType = fileNode.ParentTransformType,
                        Position = fileNode.Position
                    };

                    // Caches the new model under nodeId.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // Null if the entry under this id is not a PhysicsPointDataModel.
                return this.runtimeTable[nodeId] as PhysicsPointDataModel;
            }
        }

        return null;
    }

    /// <summary>
    /// Converts a scene node. Only Active, Guid and Name are copied; every other SceneDataModel
    /// member keeps whatever value its constructor gives it.
    /// </summary>
    internal SceneDataModel? ConvertSceneNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast requires the node under this id to be a SceneNode.
                var fileNode = (SceneNode)this.fileSubtree.NodeTable[nodeId];
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    var runtimeNode = new SceneDataModel
                    {
                        Active = fileNode.Active,
                        Guid = fileNode.Guid,
                        Name = fileNode.Name,
                    };
                    // Cached under nodeId, so later calls return this same scene object.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // Null if the entry under this id is of another runtime type.
                return this.runtimeTable[nodeId] as SceneDataModel;
            }
        }

        return null;
    }

    /// <summary>
    /// Converts a light set node, copying Name, Active and Guid.
    /// </summary>
    internal LightSetDataModel? ConvertLightSetNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast requires the node under this id to be a LightSetNode.
                var fileNode = (LightSetNode)this.fileSubtree.NodeTable[nodeId];

                // Unlike the other methods, the cache test and the Add use fileNode.Guid, while
                // the read below uses nodeId. The read finds the new entry only when the node's
                // Guid equals the id it is stored under in NodeTable.
                if (!this.runtimeTable.ContainsKey(fileNode.Guid))
                {
                    var runtimeNode = new LightSetDataModel
                    {
                        Name = fileNode.Name,
                        Active = fileNode.Active,
                        Guid = fileNode.Guid,
                    };
                    this.runtimeTable.Add(fileNode.Guid, runtimeNode);
                }

                // Reads back by nodeId, relying on that id matching fileNode.Guid.
                return this.runtimeTable[nodeId] as LightSetDataModel;
            }
        }

        return null;
    }

    /// <summary>
    /// Converts a light node with its type, shape, intensity, color, spot angles, target and shadow
    /// settings.
    /// </summary>
    internal LightDataModel? ConvertLightNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast requires the node under this id to be a LightNode.
                var fileNode = (LightNode)this.fileSubtree.NodeTable[nodeId];
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    // IESProfile is copied into AssetHandle. All area-light dimensions, including
                    // the cylinder length and radius, are copied regardless of LightType or
                    // AreaLightShape. Positional and directional intensity are kept as separate
                    // values.
                    var runtimeNode = new LightDataModel
                    {
                        Active = fileNode.Active,
                        Guid = fileNode.Guid,
                        ActiveInHypershot = fileNode.ActiveInHypershot,
                        AreaLightSize = fileNode.AreaLightSize,
                        AreaLightWidth = fileNode.AreaLightWidth,
                        AreaLightLength = fileNode.AreaLightLength,
                        AreaLightLengthCylinder = fileNode.AreaLightLengthCylinder,
                        AreaLightRadiusCylinder = fileNode.AreaLightRadiusCylinder,
                        Color = fileNode.Color,
                        ColorTemperature = fileNode.ColorTemperature,
                        DirectionalIntensity = fileNode.DirectionalIntensity,
                        InstantaneousRotation = fileNode.InstantaneousRotation,
                        InstantaneousVelocity = fileNode.InstantaneousVelocity,
                        IsBeingSimulated = fileNode.IsBeingSimulated,
                        IsLocked = fileNode.IsLocked,
                        LightAttenuation = fileNode.LightAttenuation,
                        LightType = fileNode.LightType,
                        AreaLightShape = fileNode.AreaLightShape,
                        MeshOffset = fileNode.MeshOffset,
                        Name = fileNode.Name,
                        ParentTransformType = fileNode.ParentTransformType,
                        Position = fileNode.Position,
                        PositionalIntensity = fileNode.PositionalIntensity,
                        ShadowEnabled = fileNode.ShadowEnabled,
                        SpotLightMaxAngle = fileNode.SpotLightMaxAngle,
                        SpotLightMinAngle = fileNode.SpotLightMinAngle,
                        Target = fileNode.Target,
                        Visible = fileNode.Visible,
                        AssetHandle = fileNode.IESProfile,
                    };

                    // Cached under nodeId for later requests.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // Null if the entry under this id is not a LightDataModel.
                return this.runtimeTable[nodeId] as LightDataModel;
            }
        }

        return null;
    }

    /// <summary>
    /// Converts a background node: type, image placement, physical sky, reflection, ground shadow
    /// and grid settings.
    /// </summary>
    internal BackgroundDataModel? ConvertBackgroundNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast requires the node under this id to be a BackgroundNode.
                var fileNode = (BackgroundNode)this.fileSubtree.NodeTable[nodeId];
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    // PhysicalSkyData and HdrlsProjectData are assigned directly, with no Clone
                    // call as in the pattern instance conversion. Whether the runtime model shares
                    // them with the file node depends on their types.
                    var runtimeNode = new BackgroundDataModel
                    {
                        Active = fileNode.Active,
                        Guid = fileNode.Guid,
                        ArcBegin = fileNode.ArcBegin,
                        ArcEnd = fileNode.ArcEnd,
                        BackgroundType = fileNode.BackgroundType,
                        Brightness = fileNode.Brightness,
                        Color = fileNode.Color,
                        EnablePhysicalSky = fileNode.EnablePhysicalSky,
                        EnableReflection = fileNode.EnableReflection,
                        EnableSecretSauce = fileNode.EnableSecretSauce,
                        FlipImageX = fileNode.FlipImageX,
                        GammaCorrection = fileNode.GammaCorrection,
                        GroundReflectionRoughness = fileNode.GroundReflectionRoughness,
                        ImageCenterHeight = fileNode.ImageCenterHeight,
                        Name = fileNode.Name,
                        PhysicalSkyData = fileNode.PhysicalSkyData,
                        Radius = fileNode.Radius,
                        Reflectivity = fileNode.Reflectivity,
                        Rotation = fileNode.Rotation,
                        ShadowIntensity = fileNode.ShadowIntensity,
                        EnableGroundShadow = fileNode.EnableGroundShadow,
                        FadedGroundShadow = fileNode.FadedGroundShadow,
                        ShowInEnvironmentOnly = fileNode.ShowInEnvironmentOnly,
                        BackgroundColor = fileNode.BackgroundColor,
                        EnableGrid = fileNode.EnableGrid,
                        GridCellSize = fileNode.GridCellSize,
                        GridColor = fileNode.GridColor,
                        CullBelowGround = fileNode.CullBelowGround,
                        HdrlsProjectData = fileNode.HdrlsProjectData,
                        CanBeLiveUpdated = fileNode.CanBeLiveUpdated
                    };
                    // Cached under nodeId so the return below and later calls find it.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // Null if a different runtime type already sits under this id.
                return this.runtimeTable[nodeId] as BackgroundDataModel;
            }
        }

        // Reached for Guid.Empty or an id missing from the file node table.
        return null;
    }

    /// <summary>
    /// Converts a camera node, copying projection, lens, depth of field, bokeh, motion blur, region
    /// rendering, shift, stereo, post-processing and toon settings.
    /// </summary>
    internal CameraDataModel? ConvertCameraNode(Guid nodeId)
    {
        if (nodeId != Guid.Empty)
        {
            if (this.fileSubtree.NodeTable.ContainsKey(nodeId))
            {
                // The cast requires the node under this id to be a CameraNode.
                var fileNode = (CameraNode)this.fileSubtree.NodeTable[nodeId];
                if (!this.runtimeTable.ContainsKey(nodeId))
                {
                    // PostprocessingData maps to PostProcessingData and EnableToonFilter to
                    // ToonEnabled; the other members share names. Both perspective and
                    // orthographic values are copied whatever CameraType holds.
                    var runtimeNode = new CameraDataModel
                    {
                        Active = fileNode.Active,
                        Guid = fileNode.Guid,
                        Name = fileNode.Name,
                        ActiveInHyperShot = fileNode.ActiveInHyperShot,
                        AllowUnderGround = fileNode.AllowUnderGround,
                        ApertureRadius = fileNode.ApertureRadius,
                        AspectRatio = fileNode.AspectRatio,
                        CameraType = fileNode.CameraType,
                        DepthOfFieldDistance = fileNode.DepthOfFieldDistance,
                        Display3DCameraInformation = fileNode.Display3DCameraInformation,
                        EnableDepthOfField = fileNode.EnableDepthOfField,
                        EnableBokeh = fileNode.EnableBokeh,
                        BladeCount = fileNode.BladeCount,
                        BladeAngle = fileNode.BladeAngle,
                        EnableMotionBlur = fileNode.EnableMotionBlur,
                        InstantaneousRotation = fileNode.InstantaneousRotation,
                        InstantaneousVelocity = fileNode.InstantaneousVelocity,
                        IsBeingSimulated = fileNode.IsBeingSimulated,
                        IsLocked = fileNode.IsLocked,
                        MeshOffset = fileNode.MeshOffset,
                        MotionBlurShutterTime = fileNode.MotionBlurShutterTime,
                        OrthoHeight = fileNode.OrthoHeight,
                        ParentTransformType = fileNode.ParentTransformType,
                        PerspectiveVFieldOfView = fileNode.PerspectiveVFieldOfView,
                        Position = fileNode.Position,
                        PostProcessingData = fileNode.PostprocessingData,
                        ProjectionOffset = fileNode.ProjectionOffset,
                        ProjectionSkew = fileNode.ProjectionSkew,
                        RegionDimensions = fileNode.RegionDimensions,
                        RegionOrigin = fileNode.RegionOrigin,
                        ShiftCenter = fileNode.ShiftCenter,
                        ShiftCrop = fileNode.ShiftCrop,
                        ShiftSkew = fileNode.ShiftSkew,
                        Target = fileNode.Target,
                        EnableRegionRendering = fileNode.EnableRegionRendering,
                        RegionRectangleRelative = fileNode.RegionRectangleRelative,
                        AlternateNoiseSampling = fileNode.AlternateNoiseSampling,
                        PostProcessingType = fileNode.PostProcessingType,
                        OutputBrightness = fileNode.OutputBrightness,
                        GammaCorrection = fileNode.GammaCorrection,
                        EnableFocus = fileNode.EnableFocus,
                        FocusPoint = fileNode.FocusPoint,
                        AdditionalOffset = fileNode.AdditionalOffset,
                        BackplateLensEffectsEnabled = fileNode.BackplateLensEffectsEnabled,
                        BackplateTonemappingEnabled = fileNode.BackplateTonemappingEnabled,
                        StereoMode = fileNode.StereoMode,
                        InterocularDistance = fileNode.InterocularDistance,
                        SphericalCameraOrientation = fileNode.SphericalCameraOrientation,
                        PreviewProjectedImage = fileNode.PreviewProjectedImage,
                        ToonEnabled = fileNode.EnableToonFilter,
                        ToonEdgeColor = fileNode.ToonEdgeColor,
                        ToonShadingStyle = fileNode.ToonShadingStyle,
                        ToonDetailLevel = fileNode.ToonDetailLevel,
                        ToonShadingColorOverrideChecked = fileNode.ToonShadingColorOverrideChecked,
                        ToonPreset = fileNode.ToonPreset,
                        ToonShadingOverrideColor = fileNode.ToonShadingOverrideColor
                    };
                    // Cached under nodeId, so a second call returns this camera object instead of
                    // building another.
                    this.runtimeTable.Add(nodeId, runtimeNode);
                }

                // Null if the entry under this id is not a CameraDataModel.
                return this.runtimeTable[nodeId] as CameraDataModel;
            }
        }

        // Reached for Guid.Empty or an id absent from the file node table.
        return null;
    }
}
