namespace Daldarix.Common.Interfaces.Boost
{
    /// <summary>
    /// How a render on the cluster ended, as IBoostConnectionManager.FinalizeRender reports it to the
    /// coordinator (its cluster rendering status: 2 error, 3 completed).
    /// </summary>
    public enum RenderCallbackType
    {
        RenderCancelled = 2,
        RenderFinished = 3
    }
}
