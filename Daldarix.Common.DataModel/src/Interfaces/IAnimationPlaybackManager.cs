/*
 * Playback timer with an overall time range and a workspace time range that has its own enable
 * flag. It reports whether any animation exists and holds the active animation set, which this
 * interface changes only through SetAnimationSet.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Playback;

namespace Daldarix.Common.DataModel.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationPlaybackManager : IPlaybackTimer, INotifyPropertyChanged
    {
        float OverallMinTime { get; set; }

        float OverallMaxTime { get; set; }

        float WorkspaceMinTime { get; set; }

        float WorkspaceMaxTime { get; set; }

        bool EnableWorkspaceTime { get; set; }

        bool IsAnimationExists { get; }

        IAnimationSetDataModel ActiveAnimationSet { get; }

        void SetAnimationSet(IAnimationSetDataModel animationSet);
    }
}
