/*
 * Lets the user turn the physical-sky background's rotation by dragging a single Y-axis rotation
 * handle drawn as a compass mesh. When the manipulator activates or an edit begins, it builds an
 * orientation from the background's Rotation plus π. It places that orientation at the model set's
 * bounding-box center on the ground plane and stores it in the handle's Position. When the handle
 * reports an incremental rotation, the orientation is turned around its own origin and decomposed.
 * π is then taken off again, and the result is written back to the background through the UI
 * changer if it moved by at least 0.001.
 */
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Drawing;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using System;
using System.Windows.Input;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.ObjectPanarchy.Panarchy;
using System.Windows.Media;

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    #region Compass Rose

    // HACK: there was no other way to tell the factory to create specific handles
    public class ManipulatorHandleDrawingData_CompassRose : ManipulatorHandleDrawingData
    {
        public ManipulatorHandleDrawingData_CompassRose( IPickable pickable )
            : base( pickable ) { }
    }

    /// <summary>
    /// A planar rotation handle that loads its mesh from an embedded resource and draws it at its
    /// own Position matrix on every pass.
    /// </summary>
    public class PlanarRotationManipulatorHandle_CompassRose : PlanarRotationManipulatorHandle<ManipulatorHandleDrawingData_CompassRose>
    {
        public PlanarRotationManipulatorHandle_CompassRose( IDocumentBaseContext documentContext, IManipulatorDrawingToolkit manipulatorDrawingToolkit, Common.Interfaces.System.IUserSettings userSettings )
            : base( documentContext, manipulatorDrawingToolkit, userSettings )
        {
            MeshWrapper mesh = new MeshWrapper();
            // The resource name must match the embedded resource path inside this assembly, or no
            // mesh is loaded.
            mesh.InitializeFromResource( System.Reflection.Assembly.GetExecutingAssembly(), "Daldarix.LorbeTra.Manipulate.Resources.CompassRose.bmd" );
            DrawingData.DrawableMesh = mesh;
            DrawingData.DrawSolidMesh = null;
            DrawingData.RescaleMesh = new Float3( 2, 2, 2 );
        }

        public override void OnDraw( IDrawingPass pass, IDeviceAdapterBaseContext deviceAdapterContext, ObjectManipulator owner )
        {
            // Repositioning before each draw makes the mesh follow Position changes made since the
            // previous pass.
            RepositionHandle();
            DrawingData.Draw( pass );
        }

        protected override void RepositionHandle()
        {
            // With no animation state or no camera, the matrix is left untouched, so the mesh
            // draws where it was last placed.
            if( AnimationCurrents != null && AnimationCurrents.CurrentCamera != null )
            {
                DrawingData.Matrix = Position;
            }
        }
    }

    public class CompassRoseManipulator : ObjectManipulator
    {
        #region Members
        /// <summary>
        /// The handle's Position is the only storage for this manipulator's orientation;
        /// Orientation, Position and Rotation all read and write through it.
        /// </summary>
        private readonly PlanarRotationManipulatorHandle_CompassRose yAxisRot;
        private readonly ITransformMath transformMath;
        protected IManipulatorDrawingToolkit manipulatorDrawingToolkit;
        protected IProjectDrawingManager projectDrawingManager;
        protected Interfaces.IDrawControlManager drawControlManager;
        protected Interfaces.IUiChanger changer;
        protected IModelHelpers _modelHelpers;
        #endregion // Members

        public Matrix34 Orientation
        {
            get { return yAxisRot.Position; }
            set { yAxisRot.Position = value; }
        }

        private BackgroundDataModel backgroundDataModel
        {
            // Yields null when the current background is some other type; DetermineInitialMatrix
            // and PostModify read it directly and so depend on a BackgroundDataModel being
            // current.
            get { return drawControlManager.CurrentProjectCurrents.CurrentBackground as BackgroundDataModel; }
        }

        public Float3 Position
        {
            get { return Orientation.D; }
            set
            {
                // Reads the whole matrix, replaces only its translation row, then assigns it back
                // so the handle's Position is updated.
                Matrix34 matrix = Orientation;
                matrix.D = value;
                Orientation = matrix;
            }
        }

        public Matrix33 Rotation
        {
            get { return Orientation.ToMatrix33(); }
            set
            {
                Matrix34 matrix = Orientation;
                // Only the three rotation rows are replaced, so the translation in D is kept.
                matrix.A = value.A;
                matrix.B = value.B;
                matrix.C = value.C;
                Orientation = matrix;
            }
        }

		#region Constructor
        public CompassRoseManipulator(
            IHierarchicalContext context,
            IManipulatorDrawingToolkit manipulatorDrawingToolkit,
            ITransformMath transformMath,
            IProjectDrawingManager projectDrawingManager,
            Interfaces.IDrawControlManager drawControlManager,
            Interfaces.IUiChanger changer,
            IModelHelpers modelHelpers,
            IManipulateMode manipulateMode )
            : base( context, manipulateMode )
        {
            this.transformMath = transformMath;
            this.manipulatorDrawingToolkit = manipulatorDrawingToolkit;
            this.projectDrawingManager = projectDrawingManager;
            this.drawControlManager = drawControlManager;
            this.changer = changer;
            _modelHelpers = modelHelpers;
            // The handle is resolved from the context rather than created here, so the context
            // must be able to supply this type.
            yAxisRot = Context.Get<PlanarRotationManipulatorHandle_CompassRose>();
        }
        #endregion // Constructor

        #region Methods
        public void OnTearingDown() { }

        public override void InitializeHandles()
        {
            base.InitializeHandles();
            yAxisRot.RelativeRotationalAxis = Float3.YAxis;
            yAxisRot.ManipulatorPositionChanged += Rot_ManipulatorPositionChanged;
            AddManipulatorHandle( yAxisRot );
        }

        public override void DeinitializeHandles()
        {
            // Only the event subscription is undone; the handle stays in the manipulator's handle
            // list.
            yAxisRot.ManipulatorPositionChanged -= Rot_ManipulatorPositionChanged;
        }

        public override bool CanManipulatorEdit( IBaseDataModel dataModel )
        {
            // A null model, a model that is not a background, or an EnablePhysicalSky that is
            // false or null all yield null or false here, which fails the `!= true` test.
            if( ( dataModel as BackgroundDataModel )?.EnablePhysicalSky != true )
            {
                return false;
            }
            return base.CanManipulatorEdit( dataModel );
        }

        public override void OnActivate()
        {
            // Orthonormalizing strips any scale or skew before the matrix becomes the handle's
            // Position.
            Matrix34 mat = DetermineInitialMatrix();
            mat.Orthonormalize();
            SetPosition( mat );

            base.OnActivate();
        }

        #region Setting Position
        public override void OnBeginEdit()
        {
            Matrix34 mat = DetermineInitialMatrix();
            mat.Orthonormalize();

            SetPosition( mat );

            base.OnBeginEdit();
        }

        protected override void InitializeKeyStates()
        {
            CurrentKeyState = null;
            RotationKeyState = new KeyState()
            {
                Key = Key.None
            };

            // Entering this state selects the Y handle, passes it the pick, and calls OnBeginEdit;
            // leaving it clears the selection through ResetHandles.
            RotationKeyState = new KeyState()
            {
                Key = Key.None,
                OnEnter = ( drawControl ) =>
                {
                    selectedHandle = yAxisRot;
                    selectedHandle.Selected = true;

                    selectedHandle.OnPicked( drawControl );
                    // OnBeginEdit rebuilds the orientation from the stored background rotation, so
                    // every drag starts from the current model value.
                    OnBeginEdit();
                },
                OnExit = ResetHandles
            };
        }

        protected override void ResetHandles()
        {
            if( selectedHandle != null )
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }

        private void SetPosition( Matrix34 newCenterPos )
        {
            Orientation = newCenterPos;
        }
        #endregion // Setting Position

        /// <summary>
        /// Initialize the model paths for the handles
        /// </summary>
        public override void InitializeEditingData( IBaseDataModel dataModel )
        {
            base.InitializeEditingData( dataModel );

            BackgroundDataModel background = dataModel as BackgroundDataModel;
            // Only backgrounds are registered as editing data; any other model gets just the base
            // initialization.
            if( background != null )
            {
                AddEditingData( dataModel );
            }
        }
        protected override Float3 CalculateCenterPosition()
        {
            // The center is the bounding box's center dropped to Y = 0. For example, a box from
            // (0,2,0) to (4,6,8) gives (2,0,4). Without a model set, the world origin is used.
            if( drawControlManager.CurrentProjectCurrents?.CurrentModelSet is IModelSetDataModel modelset )
            {
                var bounding = _modelHelpers.GetModelSetBoundingBox( modelset );
                var position = bounding.GetCenter();
                position.Y = 0f;
                return position;
            }
            return Float3.Origin;
        }

        private Matrix34 DetermineInitialMatrix()
        {
            // Without a view context, the identity matrix is used, which puts the rose at the
            // origin with no rotation.
            if( CurrentViewContext == null )
            {
                return Matrix34.Identity;
            }

            // π is added here and removed again in PostModify. A background Rotation of 0
            // therefore shows the rose turned half a circle.
            Matrix34 matrix = Matrix34.BuildRotationMatrixY( backgroundDataModel.Rotation + (float)Math.PI );
            matrix.D = CalculateCenterPosition();
            return matrix;
        }

        private void Rot_ManipulatorPositionChanged( object sender, ManipulatorHandle.ManipulatorHandleChangedEventArgs eventArgs )
        {
            // Rotating around the orientation's own translation keeps the rose in place while the
            // increment adds to its heading.
            SetPosition( transformMath.RotateAroundPoint( Orientation, eventArgs.IncrementalChange, Orientation.D ) );
            // PostModify must run after SetPosition so it decomposes the updated orientation.
            PostModify();
            Changed = true;
        }

        protected virtual void PostModify()
        {
            // Only the Y Euler angle is used; the position and scaling outputs are ignored.
            Matrix34.Decompose( Orientation, out Float3 position, out Float3 scaling, out Float3 rotation );

            // Undoes the π offset and shifts negative results up by 2π. For example, a decomposed
            // Y of π/2 becomes −π/2, then 3π/2.
            rotation.Y -= (float)Math.PI;
            if( rotation.Y < 0 )
            {
                rotation.Y += 2 * (float)Math.PI;
            }

            // The 0.001 tolerance keeps rounding noise from the decompose step from issuing a
            // property change when the heading has not really moved.
            if( Math.Abs( backgroundDataModel.Rotation - rotation.Y ) >= 0.001f )
            {
                // The value is changed by property name through the UI changer rather than
                // assigned directly on the model.
                changer.ChangeProperty( backgroundDataModel, nameof( BackgroundDataModel.Rotation ), rotation.Y );
            }
        }
        #endregion // Methods
    }

    #endregion // Compass Rose
}
