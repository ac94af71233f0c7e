using System;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Microsoft.Practices.ObjectBuilder;
namespace Daldarix.ObjectPanarchy.Panarchy
{
    /// <summary>
    /// OFV1: These should no longer be used.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IContext : IServiceProvider, IDisposable
    {
        /// <summary>
        /// Null when this is a root context.
        /// </summary>
        IContext Parent { get; }

        /// <summary>
        /// Provies the ability to invoke an arbitrary member of the context.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T Get<T>();

        object Get(Type type);

        /// <summary>
        /// Provides the ability to invoke an arbitrary member of the context with
        /// arguments supplied.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T Get<T>(params object[] args);

        /// <summary>
        /// THIS IS OBSOLETE AND NO LONGER SUPPORTED
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchMode"></param>
        /// <returns></returns>
        T GetService<T>(SearchMode searchMode);

        /// <summary>
        /// THIS IS OBSOLETE AND NO LONGER SUPPORTED!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        T GetService<T>();

        /// <summary>
        /// Registers a service of specified type.  If the type is abstract results are undefined.
        /// </summary>
        /// <typeparam name="T">The type to create locally</typeparam>
        void RegisterService<T>();
       
        /// <summary>
        /// Registers the T foo service with the context.
        /// </summary>
        /// <typeparam name="T">The type of thing to register.</typeparam>
        void RegisterService<T>(T foo);

        /// <summary>
        /// Registers the foo service for the specified type.  The foo object must be of the specified type.
        /// </summary>
        /// <param name="type">The type of object to register</param>
        /// <param name="foo">The object to register.</param>
        void RegisterService(Type type, object foo);

        /// <summary>
        /// Builds the specified T if it is not already built.  If present, the contextual T
        /// instance is returned.
        /// </summary>
        /// <typeparam name="T">The type of service to build</typeparam>
        /// <returns>The service instance</returns>
        T EnsureServiceBuilt<T>() where T : class;
    }
}
