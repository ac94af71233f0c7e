// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): a scene that holds actors and counts its steps; no physics runs, so nothing moves.
using System.Collections.Generic;

namespace PhysX
{
    public class Scene
    {
        private readonly List<Actor> _actors = new List<Actor>();

        internal Scene(Physics physics)
        {
            Physics = physics;
        }

        public Physics Physics { get; }

        public IEnumerable<Actor> Actors => _actors;

        /// <summary>
        /// The number of steps simulated.
        /// </summary>
        public uint Timestamp { get; private set; }

        public void AddActor(Actor actor)
        {
            _actors.Add(actor);
        }

        public void SetVisualizationParameter(VisualizationParameter parameter, float value)
        {
        }

        public void SetVisualizationParameter(VisualizationParameter parameter, bool value)
        {
        }

        public void Simulate(float elapsedTime)
        {
        }

        public bool FetchResults(bool block)
        {
            Timestamp++;
            return true;
        }
    }
}
