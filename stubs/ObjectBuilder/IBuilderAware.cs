// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: callbacks for objects that want to know when they are built and torn down.
namespace Microsoft.Practices.ObjectBuilder
{
    public interface IBuilderAware
    {
        /// <summary>
        /// Called once the object is constructed and its injection methods have run.
        /// </summary>
        void OnBuiltUp(string id);

        /// <summary>
        /// Called before the owner of the object releases it.
        /// </summary>
        void OnTearingDown();
    }
}
