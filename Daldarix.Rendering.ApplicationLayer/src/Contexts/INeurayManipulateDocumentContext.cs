/*
 * Declares the per-document manipulation context. It covers drawing control, mouse and key actors,
 * frame queuing, camera manipulation and camera keys, object manipulators, auto painting, vehicle
 * building, model scaling, part splitting and merging, and a 3Dx reader. It inherits no other
 * context. Shared services are read-only properties, mostly resolved through an Implementation
 * attribute that names the concrete type. The camera manipulators, the paint bucket manipulator
 * and the two move handles come from eight Create methods instead.
 */
using System.Reflection;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Manipulate.Background;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using Daldarix.LorbeTra.Manipulate.Materials;
using Daldarix.LorbeTra.Manipulate.Mouse;
using Daldarix.LorbeTra.Manipulate.Operations;

namespace Daldarix.Rendering.ApplicationLayer.Contexts;

[Obfuscation(Exclude = true)]
public interface INeurayManipulateDocumentContext
{
    [Implementation(typeof(DrawControlManager))]
    IDrawControlManager DrawControlManager { get; }

    [Implementation(typeof(MouseActorManager))]
    IMouseActorManager MouseActorManager { get; }

    [Implementation(typeof(KeyActorManager))]
    IKeyActorManager KeyActorManager { get; }

    /// <summary>
    /// FrameQueuer and CameraKeyManager each pair the SingleInstancePerParent rule with an
    /// Implementation type.
    /// </summary>
    [Build(CreationRules.SingleInstancePerParent)]
    [Implementation(typeof(FrameQueuer))]
    IFrameQueuer FrameQueuer { get; }

    [Build(CreationRules.SingleInstancePerParent)]
    [Implementation(typeof (CameraKeyManager))]
    ICameraKeyManager CameraKeyManager { get; }

    /// <summary>
    /// Declared as the concrete manager. The two Provides attributes list
    /// ICameraManipulationManager and ICameraFocusManager, so this one member covers both the
    /// manipulation interface and the focus interface.
    /// </summary>
    [Provides(typeof(ICameraManipulationManager)), Provides(typeof(ICameraFocusManager))]
    CameraManipulationManager CameraManipulationManager { get; }

    [Implementation(typeof(ManipulatorManager))]
    IManipulatorManager ManipulatorManager { get; }

    [Implementation(typeof(ObjectManipulatorManager))]
    IObjectManipulatorManager ObjectManipulatorManager { get; }

    [Implementation(typeof(MouseActorManipulatorManager))]
    IMouseActorManipulatorManager MouseActorManipulatorManager { get; }

    [Implementation(typeof(ManipulatorDrawingToolkit))]
    IManipulatorDrawingToolkit ManipulatorDrawingToolkit { get; }

    /// <summary>
    /// CameraActors, CameraKeyActors and BackgroundActors name their own concrete type in
    /// Implementation, and Reader3Dx does the same.
    /// </summary>
    [Implementation(typeof(CameraActors))]
    CameraActors CameraActors { get; }

    [Implementation(typeof(CameraKeyActors))]
    CameraKeyActors CameraKeyActors { get; }

    [Implementation(typeof(BackgroundActors))]
    BackgroundActors BackgroundActors { get; }

    /// <summary>
    /// The eight Create methods return concrete manipulator and handle types and carry no
    /// attributes, unlike the properties around them.
    /// </summary>
    CameraShiftManipulator CreateCameraShiftManipulator();
    CameraPolarManipulator CreateCameraPolarManipulator();
    CameraZoomManipulator CreateCameraZoomManipulator();
    CameraTwistManipulator CreateCameraTwistManipulator();
    CameraLookAtManipulator CreateCameraLookAtManipulator();
    PaintBucketManipulator CreatePaintBucketManipulator();
    AxialMoveManipulatorHandle CreateAxialMoveManipulatorHandle();
    PlanarMoveManipulatorHandle CreatePlanarMoveManipulatorHandle();

    [Implementation(typeof(ManipulatePositionMode))]
    IManipulatePositionMode ManipulatePositionMode { get; }

    [Implementation(typeof(TransformMath))]
    ITransformMath TransformMath { get; }

    [Implementation(typeof(AutoPaintingManager))]
    IAutoPaintingManager AutoPaintingManager { get; }

    [Implementation(typeof(VehicleBuilder))]
    IVehicleBuilder VehicleBuilder { get; }

    [Implementation(typeof(ModelScaleOperator))]
    IModelScaleOperator ModelScaleOperator { get; }

    /// <summary>
    /// Both drawing extensions are concrete types under the SingleInstancePerParent rule, with no
    /// Implementation attribute.
    /// </summary>
    [Build(CreationRules.SingleInstancePerParent)]
    ManipulatorDisplayDrawingExtension ManipulatorDisplayDrawingExtension { get; }

    [Build(CreationRules.SingleInstancePerParent)]
    CameraInformationDrawingExtension CameraInformationDrawingExtension { get; }

    [Implementation(typeof(TextureCoordinateMappingTransformHelpers))]
    ITextureCoordinateMappingTransformHelpers TextureCoordinateMappingTransformHelpers { get; }

    [Implementation(typeof(PartSplitter))]
    IPartSplitter PartSplitter { get; }

    [Implementation(typeof(PartMerger))]
    IPartMerger PartMerger { get; }

    /// <summary>
    /// Among the part-splitting members, only this one joins a creation rule to an Implementation
    /// type. PartSplitter and PartMerger carry only Implementation.
    /// </summary>
    [Build(CreationRules.SingleInstancePerParent)]
    [Implementation(typeof(PartSplittingViewportData))]
    IPartSplittingViewportData PartSplittingViewportData { get; }

    /// <summary>
    /// The preview mouse actor has no attributes and is declared by its concrete type.
    /// </summary>
    PartSplitPreviewMouseActor PartSplitPreviewMouseActor { get; }

    [Implementation(typeof(Reader3Dx))]
    Reader3Dx Reader3Dx { get; }
}
