/*
 * Declares the manipulation services a document context exposes, as getters and factory methods,
 * most of them carrying attributes that pair the declared type with a concrete class. Callers read
 * members such as UiChanger or FrameQueuer from one context instead of constructing those classes
 * themselves. Some members add CreationRules.Singleton or Provides, and some have no attributes at
 * all, so how each member is supplied is set per member by its own markers.
 */
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.LorbeTra.Manipulate.Background;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.Manipulate.Knob;
using Daldarix.LorbeTra.Manipulate.Manage;
using Daldarix.LorbeTra.Manipulate.Manipulator;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using Daldarix.LorbeTra.Manipulate.Mouse;
using Daldarix.LorbeTra.Manipulate.Operations;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Contexts
{
    public interface IManipulateDocumentContext
    {
        [Implementation(typeof(UiChanger))]
        IUiChanger UiChanger { get; }

        [Implementation(typeof(UiPositionChanger))]
        IUiPositionChanger UiPositionChanger { get; }

        /// <summary>
        /// Unlike the surrounding members this is a method rather than a property, so callers
        /// invoke it instead of reading it; its attribute still pairs ITransientDataChanger with
        /// TransientDataChanger.
        /// </summary>
        [Implementation(typeof(TransientDataChanger))]
        ITransientDataChanger BuildTransientChanger();

        [Implementation(typeof(DrawControlManager))]
        IDrawControlManager DrawControlManager { get; }

        /// <summary>
        /// FrameQueuer is one of the members marked CreationRules.Singleton; KnobActorManager,
        /// CameraKeyManager and the two drawing extensions below carry the same marker, and the
        /// rest of this interface does not.
        /// </summary>
        [Build(CreationRules.Singleton)]
        [Implementation(typeof(FrameQueuer))]
        IFrameQueuer FrameQueuer { get; }

        [Implementation(typeof(MouseActorManager))]
        IMouseActorManager MouseActorManager { get; }

        [Implementation(typeof(KeyActorManager))]
        IKeyActorManager KeyActorManager { get; }

        [Build(CreationRules.Singleton)]
        [Implementation(typeof(KnobActorManager))]
        IKnobActorManager KnobActorManager { get; }

        [Build(CreationRules.Singleton)]
        [Implementation(typeof(CameraKeyManager))]
        ICameraKeyManager CameraKeyManager { get; }

        /// <summary>
        /// This member has no Implementation attribute and returns the concrete
        /// CameraManipulationManager, while the two Provides attributes list the interfaces it is
        /// also declared for. ICameraFocusManager is written with its namespace so that it resolves
        /// to the Common.DataModel.Manipulate type whatever the other imported namespaces contain.
        /// </summary>
        [Provides(typeof(Common.DataModel.Manipulate.ICameraFocusManager))]
        [Provides(typeof(ICameraManipulationManager))]
        CameraManipulationManager CameraManipulationManager { get; }

        [Implementation(typeof(CameraVelocityManager))]
        ICameraVelocityManager CameraVelocityManager { get; }

        [Implementation(typeof(ModelScaleOperator))]
        IModelScaleOperator ModelScaleOperator { get; }

        [Implementation(typeof(VehicleBuilder))]
        IVehicleBuilder VehicleBuilder { get; }

        [Implementation(typeof(ManipulatorManager))]
        IManipulatorManager ManipulatorManager { get; }

        [Implementation(typeof(ObjectManipulatorManager))]
        IObjectManipulatorManager ObjectManipulatorManager { get; }

        [Implementation(typeof(MouseActorManipulatorManager))]
        IMouseActorManipulatorManager MouseActorManipulatorManager { get; }

        [Implementation(typeof(ManipulatorDrawingToolkit))]
        IManipulatorDrawingToolkit ManipulatorDrawingToolkit { get; }

        /// <summary>
        /// For CameraActors, CameraKeyActors and BackgroundActors the declared type and the
        /// implementation type are the same class, so callers depend on the concrete type directly.
        /// </summary>
        [Implementation(typeof(CameraActors))]
        CameraActors CameraActors { get; }

        [Implementation(typeof(CameraKeyActors))]
        CameraKeyActors CameraKeyActors { get; }

        [Implementation(typeof(BackgroundActors))]
        BackgroundActors BackgroundActors { get; }


        /// <summary>
        /// None of the eight Create methods carries an attribute, and each returns a concrete
        /// manipulator or handle type.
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

        /// <summary>
        /// A concrete type marked CreationRules.Singleton with no Implementation attribute, as is
        /// CameraInformationDrawingExtension below.
        /// </summary>
        [Build(CreationRules.Singleton)]
        ManipulatorDisplayDrawingExtension ManipulatorDisplayDrawingExtension { get; }

        [Build(CreationRules.Singleton)]
        CameraInformationDrawingExtension CameraInformationDrawingExtension { get; }

        [Implementation(typeof(TextureCoordinateMappingTransformHelpers))]
        ITextureCoordinateMappingTransformHelpers TextureCoordinateMappingTransformHelpers { get; }
    }
}
