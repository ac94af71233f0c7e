/*
 * A disposable handle for one progress job that spawns tasks. A task is given either as an item
 * index within a count, or as the parent progress value reached when it finishes. It may carry a
 * description and can be marked indeterminate.
 */
namespace Daldarix.Common.Interfaces.Progress
{
    using global::System;

    public interface IProgressState : IDisposable
    {
        ProgressTask CreateTask(int itemIndex, int itemCount);
        ProgressTask CreateTask(int itemIndex, int itemCount, string taskDescription);
        ProgressTask CreateTask(float parentProgressWhenFinished);
        ProgressTask CreateTask(float parentProgressWhenFinished, string taskDescription);
        ProgressTask CreateTask(float parentProgressWhenFinished, string taskDescription, bool isIndeterminate);
        void SetIsIndeterminate(bool idt);
    }
}
