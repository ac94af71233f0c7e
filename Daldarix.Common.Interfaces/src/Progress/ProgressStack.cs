using System;
using System.Collections.Generic;
using System.Windows;

namespace Daldarix.Common.Interfaces.Progress
{
    // This class allows nested progress reporting to take place.  ProgressTasks are pushed onto a stack with a
    // parent progress specifying their place in the parent task, so they should always be conceptually representing
    // the same place in the whole progress

    internal class ProgressStack
    {
        /// <summary>
        /// Absolute progress across the whole stack, from 0.0 to 1.0.
        /// </summary>
        private float overallProgress;
        /// <summary>
        /// Values from the last raised event, kept so unchanged updates raise nothing.
        /// </summary>
        private float lastOverallProgressEvent;
        private string lastMessage;
        private bool lastIsIndeterminate;

        /// <summary>
        /// Index 0 is the outermost task; the last entry is the current task.
        /// </summary>
        private readonly List<ProgressTask> taskStack = new List<ProgressTask>();

        /// <summary>
        /// Raised whenever the OverallProgress changes, or the current description changes
        /// </summary>
        internal event EventHandler<ProgressEventArgs> ProgressEvent;

        /// <summary>
        /// Description of the current top-level task
        /// </summary>
        internal string CurrentTaskDescription
        {
            get
            {
                var description = "";
                // Walks outermost to innermost, so the innermost non-empty description wins. A
                // task that suppresses subtask descriptions still gives its own description, but
                // hides every task inside it. An empty stack gives "".
                for (var i = 0; i < taskStack.Count; i++)
                {
                    if (!string.IsNullOrEmpty(taskStack[i].Description))
                    {
                        description = taskStack[i].Description;
                    }

                    if (taskStack[i].SuppressSubtaskDescriptions)
                    {
                        break;
                    }
                }
                return description;
            }
        }

        /// <summary>
        /// The number of tasks in the stack (ie. overall nest level)
        /// </summary>
        internal int TaskDepth
        {
            get
            {
                return taskStack.Count;
            }
        }

        /// <summary>
        /// The overall progress which is intended to be overgraphed onto the whole progress bar, even though the individual
        /// ProgressTask objects within might have account for less than 100% of the progress bar
        /// </summary>
        internal float OverallProgress
        {
            get
            {
                return overallProgress;
            }
        }

        /// <summary>
        /// The progress of the current top-level ProgressTask, or null if not inside any ProgressTask
        /// </summary>
        internal ProgressTask CurrentTask
        {
            get
            {
                return taskStack.Count > 0 ? taskStack[taskStack.Count - 1] : null;
            }
        }

        /// <summary>
        /// True if the current ProgressTask is indeterminate; this indicates to any UI that the
        /// progress bar should be displayed as infinite; ie. there is no determinate time at which
        /// the progress will reach 100%, for example if we're waiting for the user to choose a file
        /// </summary>
        public bool IsIndeterminate
        {
            get { return CurrentTask != null && CurrentTask.IsIndeterminate; } 
        }

        /// <summary>
        /// Starts a new nested progress task; maximum of 1.0 for the first task
        /// </summary>
        /// <param name="parentTaskProgressWhenFinished">Progress of the current parent task when this task is finished (0.0 to 1.0)</param>
        /// <param name="taskDescription">Description of this task</param>
        /// <param name="isIndeterminate">True if this task is indeterminate; this indicates to any UI that the
        /// progress bar should be displayed as infinite; ie. there is no determinate time at which
        /// the progress will reach 100%, for example if we're waiting for the user to choose a file</param>
        /// <returns>A new ProgressTask which will cover the region specified between the current progress and the progress specified by parentTaskProgressWhenFinished</returns>
        internal ProgressTask PushTask(float parentTaskProgressWhenFinished, string taskDescription, bool isIndeterminate)
        {
            var firstProgressTask = false;

            if (CurrentTask == null)
            {
                firstProgressTask = true;
            }
            // The first task must end at exactly 1.0 (exact float compare). Nested tasks are
            // scaled into their parent, so this makes the whole stack map onto the full bar.
            if (taskStack.Count == 0 && parentTaskProgressWhenFinished != 1.0f)
            {
                throw new ApplicationException("First task pushed must finish at 100%");
            }

            ProgressTask progressTask;

            var maximum = 1f;
            if (firstProgressTask)
            {
                overallProgress = 0.0f;
                // Raised before the task is on the stack, so this event carries an empty
                // description and is never indeterminate.
                OnProgressEvent();
                progressTask = new ProgressTask(overallProgress, maximum, taskDescription, isIndeterminate);
            }
            else
            {
                // Maps the parent-relative end point to an absolute one. For example, a parent
                // spanning 0.2 to 0.6 (range 0.4) with 0.5 gives a maximum of 0.2 + 0.5 * 0.4 =
                // 0.4.
                maximum = CurrentTask.Minimum + parentTaskProgressWhenFinished * CurrentTask.Range;

                try
                {
                    progressTask = new ProgressTask(overallProgress, maximum, taskDescription, isIndeterminate);
                }
                catch (ApplicationException)
                {
                    overallProgress = maximum;
                    progressTask = new ProgressTask(overallProgress, maximum, taskDescription, isIndeterminate);
                }
            }

            progressTask.Disposing += progressTask_Disposing;
            progressTask.ProgressUpdated += progressTask_ProgressUpdated;

            taskStack.Add(progressTask);

            // The first task already raised its event above.
            if (!firstProgressTask)
            {
                PossiblyRaiseProgressEvent();
            }

            return progressTask;
        }

        /// <summary>
        /// Pops the specified progress task off the stack; this is normally done by the ProgressTask when it is disposed
        /// </summary>
        /// <param name="progressTask">ProgressTask to pop off the task stack</param>
        internal void PopTask(ProgressTask progressTask)
        {
            // Only the top task may be popped. On an empty stack the indexer throws
            // ArgumentOutOfRangeException here.
            if (taskStack[taskStack.Count - 1] != progressTask)
            {
                throw new ApplicationException("Tried to pop the wrong task");
            }

            if (CurrentTask == null)
            {
                throw new ApplicationException("No current task");
            }

            // Either the last progress event was correct, or we're pushing up to a progress event which is too small; either way,
            // set the overall progress to the current task's maximum
            overallProgress = CurrentTask.Maximum;

            // Unsubscribed so a task popped without Dispose no longer drives this stack.
            progressTask.Disposing -= progressTask_Disposing;
            progressTask.ProgressUpdated -= progressTask_ProgressUpdated;

            taskStack.RemoveAt(taskStack.Count - 1);

            // Emptying the stack always ends at 1.0 and always raises an event, even if nothing
            // changed.
            if (taskStack.Count == 0)
            {
                overallProgress = 1.0f;
                OnProgressEvent();
            }
            else
            {
                PossiblyRaiseProgressEvent();
            }
        }

        private void PossiblyRaiseProgressEvent()
        {
            // Raised for a change over 0.1% of the whole bar, a new description, or a change in
            // indeterminate state.
            if (Math.Abs(overallProgress - lastOverallProgressEvent) > 0.001f || CurrentTaskDescription != lastMessage || lastIsIndeterminate != IsIndeterminate)
            {
                OnProgressEvent();
            }
        }

        private void OnProgressEvent()
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, new ProgressEventArgs(overallProgress, CurrentTaskDescription, IsIndeterminate));
            }

            // Recorded even when there are no subscribers.
            lastOverallProgressEvent = overallProgress;
            lastMessage = CurrentTaskDescription;
            lastIsIndeterminate = IsIndeterminate;
        }

        private void progressTask_Disposing(object sender, EventArgs eventArgs)
        {
            // Disposing a task that is not on top throws, and the stack is left as it was.
            if ((ProgressTask)sender != CurrentTask)
            {
                throw new ApplicationException(
                    "Task stack has become unbalanced - did you forget to Dispose a task?");
            }
            PopTask((ProgressTask)sender);
        }

        private void progressTask_ProgressUpdated(object sender, ProgressEventArgs eventArgs)
        {
            var task = (ProgressTask)sender;
            if (task != CurrentTask)
            {
                throw new ApplicationException("ProgressTask was modified when not on the top of the stack");
            }

            // Local progress scaled into the task's slice. For example, a task spanning 0.2 to 0.4
            // at 0.5 gives 0.2 + 0.2 * 0.5 = 0.3.
            overallProgress = task.Minimum + task.Range * task.Progress;
            PossiblyRaiseProgressEvent();
        }

    }
}
