/*
 * Controls a physics simulation run and reports its state through property-change notifications.
 * It exposes flags for active, paused and recording and for whether an animation exists, plus a
 * collection of recorded simulation states. It also has calls to start, toggle pause, stop, reset,
 * record a state and draw debug output in a drawing pass.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

namespace Daldarix.Common.Animation.Physics.Interfaces
{
    public interface IPhysicsManager : INotifyPropertyChanged
    {
        bool IsPhysicsActive { get; }
        bool IsAnimationExists { get; }
        bool IsPaused { get; }
        bool DoRecording { get; }

        ObservableCollection<ISimulationStateViewModel> SimulationStates { get; }

        void EnableRecording(IAnimationCurrents currents);

        void Start(IAnimationCurrents currents);

        void TogglePause();

        void Stop();

        void ResetPhysics();

        void DoDebugDisplay(IProjectDrawingStrategy strategy, IDrawingPass pass);

        void RecordSimulationState();
    }
}
