/*
 * Creates a progress job from a description, a description plus category, or a prepared
 * ProgressJob, returning its IProgressState; JobCreated announces new jobs.
 */
namespace Daldarix.Common.Interfaces.Progress
{
    using global::System;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IProgressManager
    {
        event EventHandler<ProgressJobCreatedEventArgs> JobCreated;

        IProgressState CreateJob(string description);
        IProgressState CreateJob(string description, ProgressCategories category);
        IProgressState CreateJob(ProgressJob progressJob);
    }
}
