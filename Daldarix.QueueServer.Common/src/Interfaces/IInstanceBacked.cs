namespace Daldarix.QueueServer.Common.Interfaces
{
    /// <summary>
    /// This interface provides some strictly typed fields to components
    /// which are expected to represent a logical instance backed by
    /// an <see cref="InstanceHandle"/>.
    ///
    /// Currently, this interface is only intended for internal use within
    /// <see cref="Daldarix.QueueServer.Common"/>, but in the event that this interface gets
    /// leaked outside of this assembly the fully qualified name of the
    /// Interface must remain constant in order to mitigate cross-project build constraints
    /// during a deployment.
    /// </summary>
    internal interface IInstanceBacked
    {
        /// <summary>
        /// The head of the instance that backs this component.
        /// </summary>
        InstanceHead InstanceHead { get; set; }
    }
}
