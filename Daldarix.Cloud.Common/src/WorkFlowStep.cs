namespace Daldarix.Cloud.Common
{
    /// <summary>
    /// The steps a job passes through. The queue server and the workflow managers name some
    /// steps differently; those names share one value.
    /// </summary>
    public enum WorkFlowStep
    {
        None = 0,
        NoMoreSteps = None,
        LastStep = None,
        Instantiate = 1,
        NotStarted = Instantiate,
        Initialize = 2,
        CopyToJobFolder = 3,
        SchlepToRenderNode = 4,
        Rendering = 5,
        RenderJob = Rendering,
        Render = Rendering,
        SchlepFromRenderNode = 6,
        Encoding = 7,
        Outputting = 8,
        JobOutput = Outputting,
        Billing = 9,
        ErrorProneStep = 10,
        Test = 11
    }
}
