namespace Daldarix.Common.Base.Events
{
    /// <summary>
    /// Marks a subscriber of the event aggregator; the typed IEventHandler&lt;T&gt; derives from it.
    /// </summary>
    public interface IEventHandler
    {
    }
}
