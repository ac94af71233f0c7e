using System;
using System.Collections.Generic;
using Daldarix.ObjectPanarchy.Panarchy.Builder;
using Daldarix.ObjectPanarchy.Panarchy.Container.Strategies;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.ObjectPanarchy.Panarchy.Container.Strategies.Argument;
using System.Reflection;
using Microsoft.Practices.ObjectBuilder;
// ReSharper disable PossibleMultipleEnumeration
// ReSharper disable RedundantNameQualifier
// ReSharper disable MergeCastWithTypeCheck

namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
    [Obfuscation(Exclude = true)]
    public class ContextContainer : MarshalByRefObject, IContext, IServiceProvider, IDisposable, IInitializeContext, IContextDebugInterface, IContextPolicies
    {

        /// <summary>
        /// Returns the parent to this container.
        /// </summary>
        public IContext Parent
        {
            get
            {
                CheckDisposed();

                return _parent;
            }
        }

        /// <summary>
        /// Returns the build context factory
        /// </summary>
        protected internal IContextFactory ContextFactory { get; private set; }
        #region Public methods
        /// <summary>
        /// Unlike Get&lt;T&gt;(), a failure here is rethrown as is, without being wrapped in
        /// BuildFailedException.
        /// </summary>
        public T Get2<T> (Dictionary<Type, object> args)
        {
            CheckDisposed();
            try
            {
                lock (LockObject)
                {
                    using (_locatorHelper.PushContext(this))
                    {
                        return (T)DoBuild(typeof(T), args);
                    }
                }
            }
            // ReSharper disable once RedundantCatchClause
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Gets the type given
        /// </summary>
        /// <typeparam name="T">Type to get</typeparam>
        /// <returns>The object for type T</returns>
        public T Get<T>() 
        {
            CheckDisposed();
            try
            {
                lock (LockObject)
                {
                    using (_locatorHelper.PushContext(this))
                    {
                        return (T)DoBuild(typeof(T), null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including ObjectDisposedException from nested builds, reaches the
                // caller wrapped in this exception with the original as InnerException.
                throw new BuildFailedException(string.Format("Failed to build in context {0}", GetType().Name), ex);
            }
        }

        /// <summary>
        /// Gets the type given passing an argument array for instantiation.
        /// </summary>
        /// <typeparam name="T">Type to get</typeparam>
        /// <param name="args">An array of objects to pass to instantiation. Types of the objects are used as the identifier for each argument</param>
        /// <returns>The object for type T</returns>
        public T Get<T>(params object[] args) 
        {
            CheckDisposed();
            lock (LockObject)
            {
                using (_locatorHelper.PushContext(this))
                {
                    // Arguments are keyed by type, so two arguments of the same runtime type make
                    // Add throw ArgumentException; a null argument throws NullReferenceException
                    // on GetType.
                    Dictionary<Type, object> tmp = new Dictionary<Type, object>();

                    foreach (object o in args)
                    {
                        // A Mapped argument is entered under both its source and target types, so
                        // it answers a request for either; if the two types are equal, the second
                        // Add throws.
                        Mapped map = o as Mapped;
                        if (map != null)
                        {
                            tmp.Add(map.MappedFrom, map.MappedObject);
                            tmp.Add(map.MappedTo, map.MappedObject);
                        }
                        else
                        {
                            tmp.Add(o.GetType(), o);
                        }
                    }

                    return (T)DoBuild(typeof(T), tmp);
                }
            }
        }

        /// <summary>
        /// Gets the type given from the service provider.
        /// </summary>
        /// <typeparam name="T">The type to get</typeparam>
        /// <param name="searchMode">The search mode to use</param>
        /// <returns>The object for type T</returns>
        public T GetService<T>(SearchMode searchMode)
        {
            CheckDisposed();

            // The mapping is applied here and again inside GetService(Type, SearchMode); a mapping
            // chain therefore resolves up to two steps deep.
            Type type = GetTypeMapping(typeof(T));

            object service = GetService(type, searchMode);
            if (service != null)
            {
                return (T)service;
            }
            else
            {
                return default(T);
            }
        }


        /// <summary>
        /// Gets the type given from the service provider.
        /// </summary>
        /// <typeparam name="T">Type to get</typeparam>
        /// <returns>The object for type T</returns>
        public T GetService<T>() 
        {
            return GetService<T>(SearchMode.Up);
        }

        /// <summary>
        /// Gets the type given from the service provider.
        /// </summary>
        /// <param name="t">Type to get</param>
        /// <returns>The object for type t</returns>
        public object GetService(Type t) 
        {
            return GetService(t, SearchMode.Up);
        }

        /// <summary>
        /// Gets the specified service from the local service provider or ancestors.
        /// </summary>
        /// <param name="t">The type to get</param>
        /// <param name="searchMode">The search mode to use</param>
        /// <returns>An object of type t</returns>
        public object GetService(Type t, SearchMode searchMode) 
        {
            CheckDisposed();
            // Synchronized access to _services and _parent
            lock (LockObject)
            {
                t = GetTypeMapping(t);

                object service;
                if (_services.TryGetValue(t, out service))
                {
                    return service;
                }
                else if (IsRegisteredServiceType(t))
                {
                    return Get(t);
                }
                else if (searchMode == SearchMode.Up && _parent != null)
                {
                    // Defer to parent service
                    return _parent.GetService(t);
                }

                return null;
            }
        }

        /// <summary>
        /// Reads _services without taking LockObject and without applying the type mapping, so the
        /// caller must pass the exact registered key.
        /// </summary>
        internal bool TryGetLocalService(Type t, out object service)
        {
            if (_services.TryGetValue(t, out service))
            {
                return true;
            }
            // An application service is not held here but by the application context.
            return _isApplicationServiceMap.ContainsKey(t) && ApplicationContext._services.TryGetValue(t, out service);
        }

        /// <summary>
        /// Registers a service with the ObjectPanarchy.
        /// </summary>
        /// <param name="t">Name of service to register</param>
        public void RegisterService(Type t) 
        {
            CheckDisposed();
            // Synchronized access to _services and _parent
            lock (LockObject)
            {
                PrivateSetSingleton(t);
            }
        }

        /// <summary>
        /// Registers a service with the ObjectPanarchy.
        /// </summary>
        /// <typeparam name="T">Type of service to add.</typeparam>
        public void RegisterService<T>() 
        {
            CheckDisposed();
            // Synchronized access to _services and _parent
            lock (LockObject)
            {
                PrivateSetSingleton(typeof(T));
            }
        }

        /// <summary>
        /// Only marks the type; the instance is created on first request and then cached in
        /// _services.
        /// </summary>
        private void PrivateSetSingleton(Type t)
        {
            _isSingletonMap[t] = true;
        }

        /// <summary>
        /// Marks a service type whose instance lives in the application context; the type must
        /// also be registered as a service.
        /// </summary>
        public void RegisterApplicationService(Type t)
        {
            CheckDisposed();
            lock (LockObject)
            {
                _isApplicationServiceMap[t] = true;
            }
        }

        /// <summary>
        /// The context right below the root, where a program keeps its application-wide services;
        /// the root itself when this context is the root.
        /// </summary>
        internal ContextContainer ApplicationContext
        {
            get
            {
                ContextContainer context = this;
                while (context._parent != null && context._parent._parent != null)
                {
                    context = context._parent;
                }
                return context;
            }
        }

        /// <summary>
        /// Registers an object as a service and ensures all references to
        /// a type will use this service.
        /// </summary>
        /// <typeparam name="T">Interface to register object for</typeparam>
        /// <param name="foo">Object to register</param>
        public void RegisterService<T>(T foo) 
        {
            RegisterService(typeof(T), foo);
        }

        /// <summary>
        /// Registers an object as a service and ensures all references to
        /// a type will use this service.
        /// </summary>
        /// <param name="serviceType">Interface to register object for</param>
        /// <param name="foo">Object to register</param>
        public void RegisterService(Type serviceType, object foo)
        {
            CheckDisposed();
            // A null object throws NullReferenceException here, before any state is changed.
            Type fooType = foo.GetType();
            // Synchronized access to _services and _parent
            lock (LockObject)
            {
                // The lookup uses the mapping of the concrete type, so registering the same
                // instance again is allowed, while a different instance of that type throws.
                object existingService = GetRegisteredServiceIfExists(fooType);
                if ((existingService != null) && (foo != existingService))
                {
                    throw new System.ArgumentException("Service already registered for this context with different object.");
                }

                Type existingMapping = GetMappingIfExists(serviceType);

                if (existingMapping != null)
                {
                    // An existing mapping is kept when the new object's type equals or derives
                    // from its target; the new object is then also stored under that target type.
                    if ((existingMapping != fooType) && (!existingMapping.IsAssignableFrom(fooType)))
                        throw new System.ArgumentException("Service already registered for this context with different type.");
                }
                else
                {
                    // The mapping runs from serviceType to fooType, so later requests for the
                    // interface resolve to the concrete type's entry in _services.
                    CreateMapping(fooType, serviceType);
                }

                // When the same instance is registered again, nothing is added, so the call can be
                // repeated.
                if (existingService == null)
                {
                    PrivateSetSingleton(fooType);
                    try
                    {
                        SafeAddSingleton(fooType, foo);
                        if (existingMapping != null && existingMapping != fooType)
                            SafeAddSingleton(existingMapping, foo);
                    }
                    catch (ArgumentException) // Abstract "already registered" for non-custom services
                    {
                        throw new ArgumentException("Service already registered for this context.");
                    }
                }
            }
        }

        /// <summary>
        /// Registers an object as a service and ensures all references to
        /// a type will use this service. The object is created if it doesn't exist.
        /// </summary>
        /// <typeparam name="T">T as identified by interface</typeparam>
        public T EnsureServiceBuilt<T>() where T : class
        {
            CheckDisposed();
            // Marking the type first means GetService builds the object if it is missing, instead
            // of returning null.
            RegisterService<T>();

            // ReSharper disable once UsePatternMatching
            object service = GetService<T>();
            if (service == null) throw new System.ApplicationException(string.Format("EnsureServiceBuilt: Service {0} not registered", typeof (T).Name));
            return service as T;
        }

        /// <summary>
        /// Gets the given type fully initialized.
        /// </summary>
        /// <param name="t">Type to get</param>
        /// <returns>The object for type t</returns>
        public object Get(Type t) 
        {
            CheckDisposed();
            lock (LockObject)
            {
                using (_locatorHelper.PushContext(this))
                {
                    return DoBuild(t, null);
                }
            }
        }

        /// <summary>
        /// Get all singletons.
        /// </summary>
        /// <returns>A Dictionary of all the singletons by type.</returns>
        public Dictionary<Type, object> GetSingletons() 
        {
            // The copy starts with the raw keys, then adds the concrete type and every interface
            // or base type whose mapping points to that concrete type. For example, a service
            // whose type implements IFoo, where IFoo maps to that type, appears under both keys.
            Dictionary<Type, object> singletons = new Dictionary<Type, object>(_services);

            foreach (object singleton in _services.Values)
            {
                Type singletonType = singleton.GetType();

                singletons[singletonType] = singleton;

                foreach (Type mappedType in singletonType.GetInterfaces())
                {
                    if (GetTypeMapping(mappedType) == singletonType)
                        singletons[mappedType] = singleton;
                }
                for (Type mappedType = singletonType.BaseType; mappedType != null; mappedType = mappedType.BaseType)
                {
                    if (GetTypeMapping(mappedType) == singletonType)
                        singletons[mappedType] = singleton;
                }
            }

            return singletons;
        }
        #endregion
        #region IInitialize context
        /// <summary>
        /// Initialize the context.
        /// </summary>
        public void Initialize(IContextFactory contextFactory, IContextDefinition contextDefinition, IContextManagementInternalObjects iObjects, bool buildAutos)
        {
            Initialize(contextFactory, null, contextDefinition, iObjects, buildAutos);
        }

        /// <summary>
        /// Initialize the context.
        /// </summary>
        public void Initialize(IContextFactory contextFactory, IContext parent, IContextDefinition contextDefinition, IContextManagementInternalObjects iObjects, bool buildAutos)
        {
            lock (LockObject)
            {
                // The order matters: _parent must be set before RegisterSelf, which reports this
                // context to the parent, and the policies must be in place before any auto entry
                // is built.
                uberTrace = iObjects.ThreadBuildTrace;
                ContextContainer contextParent = (ContextContainer) parent;
                ContextFactory = contextFactory;
                _parent = contextParent;
                _contextDefinition = contextDefinition;
                _locatorHelper = iObjects.StaticContextLocatorHelper;

                PolicyBuilder policyBuilder =  new PolicyBuilder();
                // The container registers itself under all its interfaces first, so the entries
                // built later can receive the context itself as a dependency.
                RegisterSelf();

                policyBuilder.UpdatePolicies(contextDefinition, this);

                OnPoliciesAdded();
                
                // buildAutos false leaves every entry to be built on first access, even those
                // marked OnContextCreation.
                if (buildAutos)
                {
                    BuildOnCreationMembers();
                }
            }
        }
        #endregion
        #region Disposed handling
        private void CheckDisposed()
        {
            if (_disposed) throw new ObjectDisposedException("ContextContainer");
        }
        #endregion

        #region Protected mapping methods
        /// <summary>
        /// Creates a mapping from one type to another. Validates that
        /// the serviceType isn't already being mapped.
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="serviceType"></param>
        protected void CreateMapping(Type targetType, Type serviceType)
        {
            lock (LockObject)
            {
                SetTypeMapping(serviceType, targetType);
            }
        }

        protected Type GetMappingIfExists(Type type)
        {
            lock (LockObject)
            {
                Type destinationType;
                if (_typeMap.TryGetValue(type, out destinationType))
                    return destinationType;
                else
                    return null;
            }
        }

        private object GetRegisteredServiceIfExists(Type type)
        {
            lock (LockObject)
            {
                type = GetTypeMapping(type);
                object service;
                _services.TryGetValue(type, out service);
                return service;
            }
        }
        #endregion

        #region Protected get implementation methods
        /// <summary>
        /// Get the entry at index given.
        /// </summary>
        /// <typeparam name="T">Type expected to be at index</typeparam>
        /// <param name="index">Index of entry.</param>
        /// <returns>Object at index of type T</returns>
        [Obfuscation(Exclude = true)]
        protected T GetInternal<T>(int index) 
        {
            // The index is the one baked into the emitted property and method bodies by
            // ContextFactory, so it must match the position in IContextEntryDefinitions.
            return GetInternal<T>(_contextDefinition.IContextEntryDefinitions[index]);
        }

        /// <summary>
        /// Get a given entry.
        /// </summary>
        /// <param name="entry"> </param>
        /// <returns>Object at index of type T</returns>
        [Obfuscation(Exclude = true)]
        protected virtual T GetInternal<T>(IContextEntryDefinition entry) 
        {
            CheckDisposed();
            lock (LockObject)
            {
                try
                {
                    // Service types go through GetService, which caches the instance and checks
                    // parents; other types are built again on every access.
                    if (IsRegisteredServiceType(typeof(T)))
                    {
                        return GetService<T>();
                    }

                    using (_locatorHelper.PushContext(this))
                    {
                        return (T) DoBuild(typeof (T), null);
                    }
                }
                // ReSharper disable once RedundantCatchClause
                catch (Exception)
                {
                    throw;
                }
            }
        }
        #endregion
        #region Internal methods
        internal virtual IContext CreateContext(Type t, bool buildAutos)
        {
            Type mappedType = MapContextType(t);
            // Writes to the console on every context creation.
            Console.WriteLine("CreateContext - type=" +t + "   mappedType=" + mappedType);

            return ContextFactory.GetContextImplementation(mappedType, this, buildAutos);
        }
        #endregion
        #region Protected methods

        protected virtual void OnPoliciesAdded()
        {
        }

        protected void BuildOnCreationMembers()
        {
            foreach (IContextEntryDefinition entry in _contextDefinition.IContextEntryDefinitions)
            {
                BuildAttribute buildAttribute = GetFirstAttribute<BuildAttribute>(entry.MemberInfo);
                // A BuildAttribute that asks for OnContextCreation wins; otherwise an
                // ImplementationAttribute can ask for it; with neither attribute, the entry is
                // built on demand.
                CreationRules creationRule = CreationRules.OnDemand;
                if (buildAttribute != null && buildAttribute.When == CreationRules.OnContextCreation)
                {
                    creationRule = CreationRules.OnContextCreation;
                }
                else
                {
                    ImplementationAttribute implementationAttribute = GetFirstAttribute<ImplementationAttribute>(entry.MemberInfo);
                    if (implementationAttribute != null && implementationAttribute.Create == CreationRules.OnContextCreation)
                    {
                        creationRule = CreationRules.OnContextCreation;
                    }
                }

                if (creationRule == CreationRules.OnContextCreation)
                {
                    Get(PolicyBuilder.GetTargetType(entry.MemberInfo));
                }
            }

            // AssignLast entries follow once every OnContextCreation entry is built.
            foreach (IContextEntryDefinition entry in _contextDefinition.IContextEntryDefinitions)
            {
                if (GetCreationRule(entry.MemberInfo) == CreationRules.AssignLast)
                {
                    Get(PolicyBuilder.GetTargetType(entry.MemberInfo));
                }
            }
        }

        /// <summary>
        /// The BuildAttribute's rule unless it is the default OnDemand; otherwise the
        /// ImplementationAttribute's Create rule.
        /// </summary>
        internal static CreationRules GetCreationRule(MemberInfo info)
        {
            BuildAttribute buildAttribute = GetFirstAttribute<BuildAttribute>(info);
            if (buildAttribute != null && buildAttribute.When != CreationRules.OnDemand)
            {
                return buildAttribute.When;
            }
            ImplementationAttribute implementationAttribute = GetFirstAttribute<ImplementationAttribute>(info);
            return implementationAttribute != null ? implementationAttribute.Create : CreationRules.OnDemand;
        }

        internal static T GetFirstAttribute<T>(MemberInfo info) where T : Attribute
        {
            // The second argument is true, so attributes inherited from base members count as
            // well; when several are present, only the first one returned is used.
            T[] attributes = (T[])info.GetCustomAttributes(typeof(T), true);

            if (attributes.Length == 0)
                return null;

            return attributes[0];
        }

        private void RegisterSelf()
        {
            Type selfType = GetType();
            // Every interface of the emitted type, including IContext and IServiceProvider, maps
            // to this type, so requests for those interfaces resolve to this container.
            foreach (Type t in selfType.GetInterfaces())
            {
                SetTypeMapping(t, selfType);
            }
            PrivateSetSingleton(selfType);
            SafeAddSingleton(selfType, this);

            // The parent is told about this child only after the child is in its own _services.
            if (_parent != null)
                _parent.ChildCreated(this);
        }

        private void SafeAddSingleton(Type type, object value)
        {
            // A duplicate key throws before OnAddSingleton runs, so subclasses never see a
            // repeated registration.
            if (_services.ContainsKey(type))
                throw new ArgumentException("Singleton already exists");

            _services.Add(type, value);

            OnAddSingleton(type, value);
        }

        protected virtual void OnAddSingleton(Type type, object value)
        {
        }

        #endregion
        #region Internal methods
        internal Type MapContextType(Type build)
        {
            Type mapto = GetTypeMapping(build);
            // Context interfaces that map to another interface are built from that interface; a
            // concrete mapping is ignored and the requested type is used.
            if (mapto.IsInterface)

                return mapto;
            else
                return build;
        }

        private void ChildCreated(ContextContainer child)
        {
            Type childType = child.GetType();
            // A child of the same emitted type is never stored, which keeps it from taking the
            // parent's own singleton key.
            if (childType == GetType())
            {
                return;
            }

            if (IsRegisteredServiceType(childType))
                SafeAddSingleton(childType, child);
        }

        #endregion
        #region Dispose method
        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposeCalled)
        {
            if (_disposed)
                return;

            if (disposeCalled)
            {
                // Teardown and disposal errors of a single service are swallowed so that the
                // remaining services are still cleaned up; the container itself is skipped to
                // avoid recursion.
                foreach (KeyValuePair<Type, object> currPair in _services)
                {
                    try
                    {
                        IBuilderAware builderAware = currPair.Value as IBuilderAware;
                        if ((builderAware != null) && (builderAware != this))
                        {
                            builderAware.OnTearingDown();
                        }
                        IDisposable disposable = currPair.Value as IDisposable;
                        if ((disposable != null) && (disposable != this))
                        {
                            disposable.Dispose();
                        }
                    }
// ReSharper disable once EmptyGeneralCatchClause
                    catch (Exception)
                    {
                    }
                }
            }
            // Runs even when called without disposeCalled, so the services are dropped without
            // being torn down.
            _services.Clear();
            _disposed = true;
        }
        #endregion

        private object DoBuild(Type type, Dictionary<Type, object> arguments)
        {
            using (_locatorHelper.PushContext(this))
            {
                // The outermost build owns the transaction, and nested DoBuild calls during that
                // build join it. The finally block clears it, so a failed build does not leak into
                // the next one.
                if (currentTransaction == null)
                {
                    try
                    {
                        BuildTransaction localTransaction = CreateBuildTransaction();
                        currentTransaction = localTransaction;
                        return localTransaction.Build(type, arguments);
                    }
                    finally
                    {
                        currentTransaction = null;
                    }
                }

                return currentTransaction.ContinueBuild(type, arguments);
            }
        }

        private BuildTransaction CreateBuildTransaction()
        {
            return new ContextualBuildTransaction(this, this as IHierarchicalContext, uberTrace);
        }

        internal void PreBuild(Builder.BuildInstanceContext buildcontext)
        {
            // Child contexts must come from ContextFactory.CreateContext; building one as an
            // ordinary dependency is rejected.
            if (ContextFactory != null && ContextFactory.IsContextInterface(buildcontext.TypeToBuild))
            {
                throw new BuildFailedException(string.Format("Attempt to create child {0} context during build", buildcontext.TypeToBuild.Name));
            }
        }

        public bool IsRegisteredServiceType(Type type)
        {
            type = GetTypeMapping(type);
            return _isSingletonMap.ContainsKey(type);
        }

        internal void ObjectConstructedAndInjected(object value)
        {
            Type type = value.GetType();
            // Uses Add, so a second instance of a service type that is already cached throws
            // ArgumentException.
            if (_isApplicationServiceMap.ContainsKey(type))
                ApplicationContext._services.Add(type, value);
            else if (IsRegisteredServiceType(type))
                _services.Add(type, value);
        }

        /// <summary>
        /// Unlike IsRegisteredServiceType, the check goes up through the parents, but each parent
        /// applies only its own mapping to the already mapped type.
        /// </summary>
        public bool IsSingleton(Type type)
        {
            type = GetTypeMapping(type);
            if (_isSingletonMap.ContainsKey(type))
                return true;
            else
                return _parent != null && _parent.IsSingleton(type);
        }

        /// <summary>
        /// Returns the context to cache this singleton
        /// </summary>
        /// <param name="type"></param>
        /// <returns>The context to cache or null if not found</returns>
        internal ContextContainer GetFactoryForSingleton(Type type)
        {
            type = GetTypeMapping(type);
            if (_isSingletonMap.ContainsKey(type))
                return this;
            else if (_parent != null)
                return _parent.GetFactoryForSingleton(type);
            else
                return null;
        }

        public Type GetTypeMapping(Type fromType)
        {
            Type toType;
            // Only one step is resolved; a chain A to B to C returns B.
            if (_typeMap.TryGetValue(fromType, out toType))
                return toType;
            return fromType;
        }

        public void SetTypeMapping(Type fromType, Type toType)
        {
            // Overwrites any earlier mapping without a check.
            _typeMap[fromType] = toType;
        }

        public void Dispose()
        {
            // Dispose(true) calls the Dispose(Boolean) method below.
            Dispose(true);

            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overridden to gurantee that object lifetime terminates with scope.
        /// </summary>
        /// <returns>null</returns>
        public override object InitializeLifetimeService()
        {
            // A null lease keeps a remoted container alive for as long as its proxy exists.
            return null;
        }

        // Services registered as singletons
        private readonly Dictionary<Type, bool> _isSingletonMap = new Dictionary<Type, bool>();
        private readonly Dictionary<Type, bool> _isApplicationServiceMap = new Dictionary<Type, bool>();
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private readonly Dictionary<Type, Type> _typeMap = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, object> _serviceCache = new Dictionary<Type, object>();

        /// <summary>
        /// Shared by all instances, see GetService.
        /// </summary>
        private static readonly object LockObject = new object();
        private ContextContainer _parent;
        private IContextDefinition _contextDefinition;
        private bool _disposed;

        private Misc.IStaticContextLocatorHelper _locatorHelper;
        private UberBuildTrace uberTrace;
        private BuildTransaction currentTransaction;
    }


}
