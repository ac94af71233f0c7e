/*
 * Lists four marker kinds: current, end, and workspace start and end.
 */
namespace Daldarix.Common.Animation.AnimationUi.Timeline
{
    using System.Reflection;

    [Obfuscation(Exclude = true)]
    public enum TimelineMarkerType
    {
        Current, End, WorkspaceStart, WorkspaceEnd
    }
}
