/*
 * Runs a PhysX simulation over the current model set and feeds the simulated poses back into the
 * document. Start fills a fresh scene with a ground plane and one bridge per simulated model or
 * part. A 10 ms dispatcher timer then passes real elapsed time into Update, which polls input,
 * shakes bodies, steps the engine and has each bridge write its pose through the transient
 * changer. The bridge list, the transient changer and the recording fields are shared by Start,
 * Update and Stop, so Start must come before Update and Stop before the next Start. Simulation
 * states are dictionaries from document object to position; they are taken automatically while
 * recording or on demand, and applied back as one undoable command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Windows.Threading;
using Daldarix.Common.Animation.Physics.Contexts;
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// Simulates the current model set. Start builds a bridge for each simulated model or part on a
    /// fresh engine scene; the timer then steps the simulation while IsPhysicsActive is set and the
    /// run is not paused; Stop shuts the bridges and the engine down. Simulated poses are written
    /// to the animation copy through a transient changer, which Stop cancels unless told to commit.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class PhysicsManager : BindableObject, IPhysicsManager
    {
        #region Data members

        /// <summary>
        /// Upper bound, in seconds, on the time one timer tick feeds into a step.
        /// </summary>
        private const double c_MaxUpdateTime = 0.25;

        /// <summary>
        /// Peak acceleration of the earthquake's back and forth along X.
        /// </summary>
        private const float c_EarthquakeAcceleration = 5.0f;

        /// <summary>
        /// Simulated seconds between two states taken while recording.
        /// </summary>
        private const float c_RecordInterval = 1.0f;

        /// <summary>
        /// Start fetches the transient changer from here, and AddBridge fetches each bridge from
        /// here.
        /// </summary>
        private readonly IDocumentBaseContext _documentContext;
        private readonly IPhysXDotNetEngine _engine;
        private readonly IPhysicsHelpers _physicsHelpers;
        private readonly IEarthquakeEffect _earthquakeEffect;
        private readonly IPhysicsManagerDataModel _physicsManagerDataModel;
        private readonly ISimulationStateDataChanger _simulationStateDataChanger;
        private readonly PhysicsController _physicsController;
        private readonly IAnimationDataProvider _animationDataProvider;
        private readonly IChanger _changer;

        /// <summary>
        /// Filled by Start and emptied by Stop; Update, the earthquake and CapturePositions all
        /// iterate over it, so between runs they find no bodies.
        /// </summary>
        private readonly List<IPhysicsNodeBridge> _bridges = new List<IPhysicsNodeBridge>();
        /// <summary>
        /// Only measures time and calls Update; whether a step actually runs is decided in Update.
        /// </summary>
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Measures real time between ticks; Start restarts it so the first tick does not include
        /// the time spent building the scene.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Set in Start and set back to null in Stop, so a second Stop skips the commit or cancel.
        /// </summary>
        private ITransientDataChanger _transientDataChanger;
        /// <summary>
        /// The poses RecordWhenMoved compares against; Start seeds it with the starting poses so a
        /// scene that never moves records nothing.
        /// </summary>
        private IDictionary<IPositionableDataModel, Matrix34> _lastRecordedPositions;
        /// <summary>
        /// Accumulated simulated seconds since the last automatic record, compared against
        /// c_RecordInterval.
        /// </summary>
        private float _timeSinceRecord;
        /// <summary>
        /// A unit line created on first debug draw and reused for every outline segment, stretched
        /// by its draw matrix.
        /// </summary>
        private MeshWrapper _lineMesh;

        private bool _isPhysicsActive;
        private bool _isPaused;
        private bool _doRecording;

        #endregion

        #region Constructor

        public PhysicsManager(IDocumentBaseContext documentContext, IPhysXDotNetEngine engine, IPhysicsHelpers physicsHelpers,
            IEarthquakeEffect earthquakeEffect, IPhysicsManagerDataModel physicsManagerDataModel,
            ISimulationStateDataChanger simulationStateDataChanger, PhysicsController physicsController,
            IAnimationDataProvider animationDataProvider, IChanger changer)
        {
            _documentContext = documentContext;
            _engine = engine;
            _physicsHelpers = physicsHelpers;
            _earthquakeEffect = earthquakeEffect;
            _physicsManagerDataModel = physicsManagerDataModel;
            _simulationStateDataChanger = simulationStateDataChanger;
            _physicsController = physicsController;
            _animationDataProvider = animationDataProvider;
            _changer = changer;

            // Background priority lets input and rendering go before the ticks; 10 ms gives about
            // 100 ticks a second when the dispatcher keeps up.
            _timer = new DispatcherTimer(DispatcherPriority.Background);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            _timer.Tick += TimerTick;
        }

        #endregion

        #region Properties

        public IAnimationCurrents AnimationCurrents { get; set; }

        public bool IsPhysicsActive
        {
            get { return _isPhysicsActive; }
            set { _isPhysicsActive = value; RaiseThisPropertyChanged(); }
        }

        public bool IsPaused
        {
            get { return _isPaused; }
            set { _isPaused = value; RaiseThisPropertyChanged(); }
        }

        public bool DoRecording
        {
            get { return _doRecording; }
            private set { _doRecording = value; RaiseThisPropertyChanged(); }
        }

        /// <summary>
        /// True when the current animation set holds an animation.
        /// </summary>
        public bool IsAnimationExists => AnimationCurrents?.CurrentAnimationSet?.GetAllAnimationsRecursive().Any() == true;

        public ObservableCollection<ISimulationStateViewModel> SimulationStates { get; } = new ObservableCollection<ISimulationStateViewModel>();

        #endregion

        #region Run

        /// <summary>
        /// Builds the scene of the current model set. Steps run only once the caller sets
        /// IsPhysicsActive.
        /// </summary>
        public void Start(IAnimationCurrents currents)
        {
            // Stored before any bridge is added, because AddBridge hands it to car bridges.
            AnimationCurrents = currents;
            _engine.InitalizePhysics();
            Scene scene = _engine.Scene;
            _transientDataChanger = _documentContext.Get<ITransientDataChanger>();
            // The ground goes in before the bridges, so it is already in the scene when they
            // initialize.
            AddGround(scene);

            if (currents.CurrentModelSet != null)
            {
                foreach (IModelInstanceDataModel model in currents.CurrentModelSet.Models)
                {
                    // A model simulated as a whole gets one bridge, and continue keeps its parts
                    // from getting bridges of their own.
                    if (PhysicsHelpers.IsSimulatedObject(model))
                    {
                        AddBridge(model.UserPhysics, model);
                        continue;
                    }
                    foreach (IPartInstanceDataModel part in model.Parts.Where(PhysicsHelpers.IsSimulatedObject))
                    {
                        AddBridge(part.UserPhysics, part);
                    }
                }
            }

            // The template wheel: radius 0.5 and length 0.5 along Y, which the car bridge scales to
            // each wheel's height and width.
            IMesh cylinder = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Cylinder, new ProceduralCylinderData(0.5f, 0.5f));
            var cylinderVertices = cylinder.Vertices.ToList();
            // Flattens each triangle face into three indices, so 10 faces give a list of 30
            // indices.
            var cylinderIndices = cylinder.Faces.SelectMany(face => new[] { face.x, face.y, face.z }).ToList();
            foreach (IPhysicsNodeBridge bridge in _bridges)
            {
                // Every bridge gets the same template lists; FirstUpdate runs right after each
                // bridge's own initialization.
                bridge.InitializePhysics(scene, cylinderVertices, cylinderIndices);
                bridge.FirstUpdate();
            }

            // Order matters: positions are captured once the bridges exist, and the stopwatch
            // restarts right before the timer so the first tick measures only waiting time.
            _lastRecordedPositions = CapturePositions();
            _timeSinceRecord = 0.0f;
            _stopwatch.Restart();
            _timer.Start();
        }

        /// <summary>
        /// One step: reads the driving devices, shakes the bodies while the earthquake is on, steps
        /// the engine and writes the simulated poses back.
        /// </summary>
        public void Update(float elapsedTime)
        {
            // While inactive or paused, TimerTick still restarts the stopwatch, so the paused time
            // is thrown away and resuming does not make a large first step.
            if (!IsPhysicsActive || IsPaused)
            {
                return;
            }
            // Devices are read first so the bridges' PreUpdate sees this tick's input; bridges get
            // the fixed StepSize from the data model, while the engine gets the real elapsed time.
            _physicsController.Update();
            UpdateEarthquake(elapsedTime);
            foreach (IPhysicsNodeBridge bridge in _bridges)
            {
                bridge.PreUpdate(_physicsManagerDataModel.StepSize);
            }
            _engine.Update(elapsedTime);
            foreach (IPhysicsNodeBridge bridge in _bridges)
            {
                // Poses are written only after the engine step, so each write reflects the step
                // just taken.
                bridge.UpdateTransforms(_transientDataChanger);
            }
            if (DoRecording)
            {
                RecordWhenMoved(elapsedTime);
            }
        }

        public void TogglePause()
        {
            IsPaused = !IsPaused;
        }

        public void Stop()
        {
            Stop(false);
        }

        /// <summary>
        /// Ends the run. The simulated poses are cancelled, so the scene returns to where it was,
        /// unless commitChanges is set.
        /// </summary>
        public void Stop(bool commitChanges)
        {
            // The timer stops first, so no tick can step bridges that are being shut down.
            _timer.Stop();
            foreach (IPhysicsNodeBridge bridge in _bridges)
            {
                // Each bridge is shut down and then disposed if it supports it; the list is
                // cleared afterwards, because clearing it while iterating would throw.
                bridge.ShutDown();
                (bridge as IDisposable)?.Dispose();
            }
            _bridges.Clear();
            if (_transientDataChanger != null)
            {
                if (commitChanges)
                {
                    _transientDataChanger.CommitChanges();
                }
                else
                {
                    _transientDataChanger.CancelChanges();
                }
                _transientDataChanger = null;
            }
            // Recorded positions are cleared and the earthquake is reset so its progress starts at
            // 0 in the next run; the engine goes down only after every bridge.
            _simulationStateDataChanger.ClearRecords();
            _earthquakeEffect.Stop();
            _engine.ShutDown();
            // The setters raise PropertyChanged, so bound views see the run as ended.
            IsPhysicsActive = false;
            IsPaused = false;
            DoRecording = false;
        }

        /// <summary>
        /// Starts the run over from the scene's start, keeping pause and recording as they were.
        /// </summary>
        public void ResetPhysics()
        {
            // Pause and recording are saved first, because Stop clears both.
            bool isPaused = IsPaused;
            bool doRecording = DoRecording;
            // Stop cancels the simulated poses, so Start rebuilds from the document's untouched
            // positions using the AnimationCurrents kept from the last Start.
            Stop(false);
            Start(AnimationCurrents);
            // Stop cleared IsPhysicsActive, and Start does not set it, so it is set here to keep
            // the restarted run stepping.
            IsPhysicsActive = true;
            IsPaused = isPaused;
            DoRecording = doRecording;
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Caps one step so a stalled dispatcher cannot cause a huge jump: after a 1.2 s freeze
            // the step is 0.25 s, while a normal tick gives about 0.01 s.
            double elapsed = Math.Min(_stopwatch.Elapsed.TotalSeconds, c_MaxUpdateTime);
            _stopwatch.Restart();
            Update((float)elapsed);
        }

        private void AddBridge(UserPhysics userPhysics, IPositionableDataModel model)
        {
            IPhysicsNodeBridge bridge;
            // A CarPhysics on something that is not found to be a car falls through to the checks
            // below.
            if (userPhysics is CarPhysics && CarPhysicsBridge.DetermineIsCar(model as IModelInstanceDataModel))
            {
                var car = _documentContext.Get<CarPhysicsBridge>();
                car.SetAnimationCurrents(AnimationCurrents);
                bridge = car;
            }
            else if (userPhysics is RigidBodyPhysics)
            {
                bridge = _documentContext.Get<RigidBodyBoundingBoxPhysicsBridge>();
            }
            else if (userPhysics is StaticBodyPhysics)
            {
                bridge = _documentContext.Get<StaticBoundingBoxPhysicsBridge>();
            }
            else
            {
                // Any other physics type gets no bridge and is left out of the simulation.
                return;
            }
            bridge.SetModel(model);
            _bridges.Add(bridge);
        }

        /// <summary>
        /// The drivable ground at height 0, with the surface values of a static body.
        /// </summary>
        private static void AddGround(Scene scene)
        {
            // Created only to read the default friction and restitution of a static body.
            var surface = new StaticBodyPhysics();
            RigidStatic ground = scene.Physics.CreateRigidStatic();
            ground.Name = "Ground";
            Shape shape = ground.CreateShape(new PlaneGeometry(), scene.Physics.CreateMaterial(surface.StaticFriction, surface.DynamicFriction, surface.Restitution));

            var simulationFilterData = new FilterData();
            // The ground's own collision flag and the flags it collides against go into the first
            // two simulation filter words.
            simulationFilterData.Word0 = (uint)CollisionFlag.COLLISION_FLAG_GROUND;
            simulationFilterData.Word1 = (uint)CollisionFlag.COLLISION_FLAG_GROUND_AGAINST;
            shape.SetSimulationFilterData(simulationFilterData);
            var queryFilterData = new FilterData();
            // The query filter data marks the plane as a surface vehicle queries can drive on.
            VehicleManager.VehicleSetupDrivableShapeQueryFilterData(ref queryFilterData);
            shape.SetQueryFilterData(queryFilterData);

            // A plane's normal is its x axis, turned here onto +Y.
            ground.GlobalPose = Matrix4x4.CreateRotationZ((float)(Math.PI / 2));
            scene.AddActor(ground);
        }

        private void UpdateEarthquake(float elapsedTime)
        {
            // Keeps the effect in step with the data model's switch; Apply restarts the shake at
            // progress 0.
            if (_physicsManagerDataModel.EnableEarthquakeEffect != _earthquakeEffect.IsActive)
            {
                if (_physicsManagerDataModel.EnableEarthquakeEffect)
                {
                    _earthquakeEffect.Apply();
                }
                else
                {
                    _earthquakeEffect.Stop();
                }
            }
            if (!_earthquakeEffect.IsActive)
            {
                return;
            }
            _earthquakeEffect.Update(elapsedTime);
            // One sine period per shake cycle: progress 0.25 gives +5, 0.5 gives 0, and 0.75 gives
            // -5; at 10 ms ticks with a 0.5 s cycle, progress moves by 0.02 per tick.
            float intensity = c_EarthquakeAcceleration * (float)Math.Sin(2.0 * Math.PI * _earthquakeEffect.ShakeProgressValue);
            // Only rigid body bridges are shaken; static and car bridges are left alone.
            foreach (RigidBodyBoundingBoxPhysicsBridge body in _bridges.OfType<RigidBodyBoundingBoxPhysicsBridge>())
            {
                body.ApplyEarthquakeEffect(Vector3.UnitX, intensity);
            }
        }

        #endregion

        #region Simulation states

        /// <summary>
        /// Records states from now on: while the run goes, a state is taken every c_RecordInterval
        /// when anything has moved since the last one.
        /// </summary>
        public void EnableRecording(IAnimationCurrents currents)
        {
            AnimationCurrents = currents;
            // Counting starts from zero, so the first automatic record comes one interval later;
            // the comparison is still against the last recorded or starting poses.
            _timeSinceRecord = 0.0f;
            DoRecording = true;
        }

        public void RecordSimulationState()
        {
            // A manual record skips the moved check and does not update the baseline used by
            // RecordWhenMoved.
            SimulationStates.Add(new SimulationStateViewModel(CapturePositions()));
        }

        /// <summary>
        /// Moves the document objects to the state's positions in one undoable step.
        /// </summary>
        public void ApplySimulationState(ISimulationStateViewModel simulationState)
        {
            // Only states holding the dictionary shape built by CapturePositions can be applied;
            // anything else, or null, does nothing.
            var positions = simulationState?.Data as IDictionary<IPositionableDataModel, Matrix34>;
            if (positions == null)
            {
                return;
            }
            // All position changes go into one composite command, so a single undo reverts the
            // whole state.
            using (_changer.BeginCompositeCommand())
            {
                foreach (KeyValuePair<IPositionableDataModel, Matrix34> position in positions)
                {
                    _changer.ChangeProperty(position.Key, "Position", position.Value);
                }
            }
        }

        public void DeleteSimulationState(ISimulationStateViewModel simulationState)
        {
            SimulationStates.Remove(simulationState);
        }

        public void ClearSimulationStates()
        {
            SimulationStates.Clear();
        }

        private void RecordWhenMoved(float elapsedTime)
        {
            _timeSinceRecord += elapsedTime;
            // The remainder is dropped rather than carried over: with 0.3 s steps, the count
            // reaches 1.2 s, a record is taken, and the count restarts at 0.
            if (_timeSinceRecord < c_RecordInterval)
            {
                return;
            }
            _timeSinceRecord = 0.0f;
            IDictionary<IPositionableDataModel, Matrix34> positions = CapturePositions();
            // A pose counts as unmoved only on exact matrix equality, and a key missing from the
            // last record counts as moved; with no positions at all, All is true and nothing is
            // recorded.
            if (positions.All(position => _lastRecordedPositions.TryGetValue(position.Key, out Matrix34 last) && last == position.Value))
            {
                return;
            }
            // The baseline moves only when a state is actually added.
            _lastRecordedPositions = positions;
            SimulationStates.Add(new SimulationStateViewModel(positions));
        }

        /// <summary>
        /// The simulated positions, keyed by the document objects they belong to.
        /// </summary>
        private IDictionary<IPositionableDataModel, Matrix34> CapturePositions()
        {
            var positions = new Dictionary<IPositionableDataModel, Matrix34>();
            foreach (IPositionableDataModel simulated in _bridges.SelectMany(bridge => bridge.ModifiedPositionableData).Where(model => model != null))
            {
                // Simulated copies are mapped back to their document objects, falling back to the
                // object itself when no mapping exists; if two objects map to the same key, the
                // later one overwrites the earlier.
                positions[_animationDataProvider.GetMappedDataModelAnimationToDocument(simulated) ?? simulated] = simulated.Position;
            }
            return positions;
        }

        #endregion

        #region Debug display

        /// <summary>
        /// Draws the outlines of the scene's collision shapes while a run is active.
        /// </summary>
        public void DoDebugDisplay(IProjectDrawingStrategy strategy, IDrawingPass pass)
        {
            // Nothing is drawn outside an active run or once the engine has no scene.
            if (!IsPhysicsActive || _engine.Scene == null)
            {
                return;
            }
            if (_lineMesh == null)
            {
                _lineMesh = new MeshWrapper();
                _lineMesh.InitializeProceduralMesh(ProceduralMeshType.Line, new ProceduralLineData(Float3.Origin, Float3.ZAxis));
            }
            // Every outline is drawn in opaque green.
            var material = new ColorMaterial { Color = new Color4F(0.0f, 1.0f, 0.0f, 1.0f) };
            foreach (Shape shape in _engine.Scene.Actors.OfType<RigidActor>().SelectMany(actor => actor.Shapes))
            {
                Matrix34 pose = _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(shape.GlobalPose);
                // The pose is passed by ref because GetShapeLines may put a mesh scale in front of
                // it before the endpoints are transformed.
                foreach (Float3[] line in GetShapeLines(shape.Geometry, ref pose))
                {
                    // Each segment is drawn by stretching the shared unit line between the two
                    // world-space endpoints.
                    pass.DrawList.AddDrawable(material, _lineMesh, DrawHelpers.GetLineDrawingMatrix(pose.Transform(line[0]), pose.Transform(line[1])));
                }
            }
        }

        /// <summary>
        /// The lines of a shape in its own space; a mesh's scale is put in front of the pose.
        /// </summary>
        private List<Float3[]> GetShapeLines(Geometry geometry, ref Matrix34 pose)
        {
            // Only convex meshes, triangle meshes and boxes yield lines; any other geometry, such
            // as the ground plane, draws nothing.
            switch (geometry)
            {
                case ConvexMeshGeometry convex:
                    pose = Matrix34.Scale(_physicsHelpers.Float3FromVector3(convex.Scale.Scale)) * pose;
                    return _physicsHelpers.CreateLinesforConvexmesh(convex.ConvexMesh);
                case TriangleMeshGeometry triangles:
                    pose = Matrix34.Scale(_physicsHelpers.Float3FromVector3(triangles.Scale.Scale)) * pose;
                    return _physicsHelpers.CreateLinesforTriangleMesh(triangles.TriangleMesh);
                case BoxGeometry box:
                    Float3 halfExtents = _physicsHelpers.Float3FromVector3(box.HalfExtents);
                    // A box is rebuilt from its half extents as a bounding box centred on the
                    // shape's origin, so its pose needs no extra scale.
                    return _physicsHelpers.CreateLinesFromBoundingBox(new AxisAlignedBoundingBox(-halfExtents, halfExtents));
                default:
                    return new List<Float3[]>();
            }
        }

        #endregion
    }
}
