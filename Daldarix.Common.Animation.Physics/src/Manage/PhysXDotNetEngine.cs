/*
 * Wraps a PhysX foundation, physics object and scene and advances the scene in fixed-size steps.
 * InitalizePhysics must run before Update, because it creates the Foundation, Physics and Scene
 * and reads gravity and step size from the data model. Update gathers elapsed time and runs one
 * simulate-and-fetch pass per call once a whole step has built up. ShutDown releases the
 * foundation and physics, and Dispose releases the error output and foundation.
 */
using System;
using System.Numerics;
using Daldarix.Common.Animation.Physics.Contexts;
using Daldarix.Common.DataModel;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Manage
{
    public class PhysXDotNetEngine : IPhysXDotNetEngine, IDisposable
    {
        private readonly PhysicsManagerDataModel _physicsManagerDataModel;
        private readonly ErrorOutput _errorOutput;

        private Foundation _foundation;
        private float _mAccumulator;
        private float _stepSize;
        private bool _disposedValue;

        public PhysXDotNetEngine(PhysicsManagerDataModel physicsManagerDataModel)
        {
            _physicsManagerDataModel = physicsManagerDataModel;
            _errorOutput = new ErrorOutput();
        }

        public void InitalizePhysics()
        {
            _foundation = new Foundation(_errorOutput);

            PhysX.VisualDebugger.Pvd pvd = null;
            Physics = new PhysX.Physics(_foundation, true, pvd);
            
            Scene = Physics.CreateScene(_physicsManagerDataModel.Gravity, 1);
            
            Scene.SetVisualizationParameter(PhysX.VisualizationParameter.Scale, 2);
            Scene.SetVisualizationParameter(PhysX.VisualizationParameter.CollisionShapes, true);
            Scene.SetVisualizationParameter(PhysX.VisualizationParameter.ActorAxes, true);

            _mAccumulator = 0.0f;
            // Stored once here, so later changes to the data model's step size are not picked up
            // until the next initialization.
            _stepSize = _physicsManagerDataModel.StepSize;
        }
        
        public void Update(float elapsedTime)
        {
            _mAccumulator += elapsedTime;
            // With a step of 0.016 and calls of 0.01, the first call leaves 0.01 and returns. The
            // second reaches 0.02, subtracts 0.016 to keep 0.004, and simulates once. A single
            // call never runs more than one step, even if several steps' worth of time has built
            // up.
            if (_mAccumulator < _stepSize) return;
            _mAccumulator -= _stepSize;
            Scene.Simulate(_stepSize);
            // Passing true makes the call wait until the step has finished, so the scene's results
            // are ready before Update returns.
            Scene.FetchResults(true);
        }
        
        public void ShutDown()
        {
            // Skipped before initialization and after an earlier ShutDown, because in both cases
            // Physics is null.
            if (Physics != null && !Physics.Disposed)
            {
                _foundation.Dispose();
                _foundation = null; 
                Physics.Dispose();
                Physics = null;
            }
        }

        private SceneDesc CreateSceneDesc(Foundation foundation)
        {
            return new SceneDesc(null)
            {
                Gravity = new Vector3(0, _physicsManagerDataModel.Gravity, 0),
                FilterShader = new SampleFilterShader()
            };
        }

        public PhysX.Physics Physics { get; private set; }

        public Scene Scene { get; private set; }
        
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _errorOutput?.Dispose();
                    _foundation?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
