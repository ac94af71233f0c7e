using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.ObjectPanarchy.Panarchy.Container;
using Daldarix.ObjectPanarchy.Panarchy.Container.Strategies.Argument;
using Microsoft.Practices.ObjectBuilder;
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
    /// <summary>
    /// One transaction drives a single top-level build: it constructs the requested object and its
    /// constructor dependencies, then runs injection methods and OnBuiltUp callbacks on everything
    /// it made.
    /// </summary>
    class BuildTransaction
    {

        /// <summary>
        /// Holds an uninitialized singleton handed out early to break a cycle, with the constructor
        /// and arguments needed to finish it later.
        /// </summary>
        private class DelayedConstructionData
        {
            private readonly object what;
            private List<object> parameters;
            private ConstructorInfo ctor;

            public DelayedConstructionData(object what)
            {
                this.what = what;
            }

            public object What
            {
                get { return what; }
            }

            public List<object> Parameters
            {
                get { return parameters; }
                set { parameters = value; }
            }

            public ConstructorInfo Ctor
            {
                get { return ctor; }
                set { ctor = value; }
            }
        }




        /// <summary>
        /// This is used throughout the build operation so that policies that implement IBuildUpAware could do their
        /// injection.
        /// </summary>
        private readonly Queue<object> builtObjectsNeedingInjection = new Queue<object>();
        /// <summary>
        /// Objects move from injection to this queue once their injection methods have run; they
        /// get OnBuiltUp only after the whole graph is finished.
        /// </summary>
        private readonly Queue<object> builtObjectsNeedingOnBuilt = new Queue<object>();

        /// <summary>
        /// Uninitialized singletons whose constructors still have to be run on the existing
        /// instance.
        /// </summary>
        private readonly Queue<object> builtObjectsNeedingConstruction = new Queue<object>();

        /// <summary>
        /// This collection is to track the requested types as the build process goes.  This
        /// allows for observers to utilize the stack to react to odd situations, particularly
        /// it allows the LifetimeStrategy to deliver singletons appropriately.
        /// </summary>
        private readonly List<Type> builtTypes = new List<Type>();

        /// <summary>
        /// This tracks the transaction behavior regarding singletons.  Specifically it guarantees that the same instance always is returned
        /// for a singleton.
        /// </summary>
        private readonly Stack<int> singletonDepth = new Stack<int>();

        private readonly ContextContainer contextContainer;

        private readonly UberBuildTrace uberTrace;

        // This is used to resolve circular references amongst singletons, so that we can return
        //  the same object to satisfy a circular dependency.  
        private Dictionary<Type, object> builtObjectMapping = new Dictionary<Type, object>();

        /// <summary>
        /// Count of singleton builds currently in progress; it goes up and down together with
        /// pushes and pops on singletonDepth.
        /// </summary>
        private int singletonCount;

        public BuildTransaction(ContextContainer contextContainer, UberBuildTrace uberTrace)
        {
            this.contextContainer = contextContainer;
            this.uberTrace = uberTrace;
        }

        public object Build(Type type, Dictionary<Type, object> arguments)
        {
            BuildAction ba = null;
            try
            {
                if (uberTrace != null)
                    ba = uberTrace.BuildCalled(type, arguments);
                // A caller-supplied map replaces the mapping outright, so supplied objects satisfy
                // requests for their key types and later singletons are recorded into the caller's
                // dictionary.
                if (arguments != null)
                    builtObjectMapping = arguments;
                return Build(type);
            }
            finally
            {
                // This runs even when the build throws, so the trace's pending stack stays
                // balanced with BuildCalled.
                if (uberTrace != null)
                    uberTrace.BuildDone(ba);
            }
        }

        /// <summary>
        /// Builds and drains the pending queues, but leaves OnBuiltUp and the failure cleanup to
        /// the outer Build; the arguments parameter is not read here.
        /// </summary>
        public object ContinueBuild(Type type, Dictionary<Type, object> arguments)
        {
            object rv = BuildDown(type);
            ProcessPendingObjects();
            return rv;
        }

        /// <summary>
        /// Builds an instance of the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>An object of the requested type.</returns>
        private object Build(Type type)
        {
            try
            {
                // The -1 sentinel means Peek in BuildDown always finds a value, and any earlier
                // build-stack index (0 or more) is greater than it.
                singletonDepth.Push(-1);
                // Make sure that we have a singleton depth item to start
                //  with so we don't accidentially build a singleton twice.

                object rv = BuildDown(type);

                // Constructors and injection run only after the whole graph is built, so circular
                // singletons already exist when they are wired.
                ProcessPendingObjects();

                // OnBuiltUp runs last, after every object in the graph has been constructed and
                // injected.
                CallOnBuilt();

                return rv;
            }
            catch (System.Exception ex)
            {
                // Call OnBuildUpFail for all those who wanted injection

                object[] paramList = new object[builtObjectsNeedingInjection.Count + builtObjectsNeedingOnBuilt.Count];
                // The object list is copied before CallBuildFailure empties the queues, so the
                // exception can carry every object that was built or injected.
                if (builtObjectsNeedingInjection.Count > 0)
                {
                    builtObjectsNeedingInjection.CopyTo(paramList, 0);
                }
                if (builtObjectsNeedingOnBuilt.Count > 0)
                {
                    builtObjectsNeedingOnBuilt.CopyTo(paramList, builtObjectsNeedingInjection.Count);
                }

                try
                {
                    CallBuildFailure();
                }
                catch (System.Exception ex2)
                {
                    // If cleanup also fails, the cleanup exception becomes the inner exception and
                    // the original build exception is dropped.
                    throw new BuildFailedException(String.Format("Build failed on type {0}, and then again in BuildFailure cleanup", type.Name), ex2, paramList);
                }
                throw new BuildFailedException(String.Format("Build failed on type {0}", type.Name), ex, paramList);
            }
        }

        private void CallBuildFailure()
        {
            while (builtObjectsNeedingInjection.Count > 0)
                CallOnBuildFail(builtObjectsNeedingInjection.Dequeue());

            while (builtObjectsNeedingOnBuilt.Count > 0)
                CallOnBuildFail(builtObjectsNeedingOnBuilt.Dequeue());
        }

        /// <summary>
        /// Only objects that implement IBuildUpFail are notified; if one throws, the remaining
        /// queued objects get no notification.
        /// </summary>
        private static void CallOnBuildFail(object what)
        {
            try
            {
                IBuildUpFail ifAware = what as IBuildUpFail;
                if (ifAware != null)
                    ifAware.OnBuildUpFail();
            }
            catch (System.Exception ex2)
            {
                throw new ApplicationException("Got Exception while trying to clean up a failed ObjectFactory build. Some objects will be in inconsistent state.", ex2);
            }
        }

        /// <summary>
        /// Both the IBuildUpAware and the ObjectBuilder IBuilderAware callbacks are called with
        /// null.
        /// </summary>
        private void CallOnBuilt()
        {
            // Now we go through all of the objects that need the OnBuiltUp invoked
            while (builtObjectsNeedingOnBuilt.Count > 0)
            {
                object next = builtObjectsNeedingOnBuilt.Dequeue();

                IBuildUpAware ifAware = next as IBuildUpAware;
                if (ifAware != null)
                    ifAware.OnBuiltUp(null);

                IBuilderAware locAware = next as IBuilderAware;
                if (locAware != null)
                    locAware.OnBuiltUp(null);
            }
        }

        /// <summary>
        /// Running a deferred constructor queues its object for injection, and injection methods
        /// can build further objects, so the loop repeats until both queues are empty.
        /// </summary>
        private void ProcessPendingObjects()
        {
            while (builtObjectsNeedingConstruction.Count > 0 || builtObjectsNeedingInjection.Count > 0)
            {
                while (builtObjectsNeedingConstruction.Count > 0)
                {
                    object next = builtObjectsNeedingConstruction.Dequeue();
                    InvokeConstructor(next);
                }

                while (builtObjectsNeedingInjection.Count > 0)
                {
                    object next = builtObjectsNeedingInjection.Dequeue();
                    CallInjectionMethods(next);
                }
            }
        }

        private void InvokeConstructor(object what)
        {
            Type type = what.GetType();
            System.Diagnostics.Debug.Assert(type != null);

            // The entry is looked up by the object's runtime type, so it must have been stored
            // under that type and not under an interface it satisfies.
            DelayedConstructionData constructionData = TryGetConstructionData(type);
            if (constructionData == null)
                throw new ApplicationException(String.Format("The ObjectPanarchy ObjectFactory code failed. No DelayedConstructionData was found for a delayed build of {0}", type.Name));
            // The constructor runs on the existing uninitialized instance, so references already
            // handed out stay valid.
            constructionData.Ctor.Invoke(what, constructionData.Parameters.ToArray());
            builtObjectsNeedingInjection.Enqueue(what);
        }

        /// <summary>
        /// Each located injection method gets its parameters built through BuildDown. The object is
        /// then reported to the context container and queued for OnBuiltUp.
        /// </summary>
        protected virtual void CallInjectionMethods(object value)
        {
            Type valueType = value.GetType();
            foreach (var item in BuilderInjectionPointLocator.GetInjectionMethods(valueType))
            {
                List<object> parameters = GetParameters(valueType, item, item.GetParameters());
                item.Invoke(value, parameters.ToArray());
            }
            contextContainer.ObjectConstructedAndInjected(value);
            builtObjectsNeedingOnBuilt.Enqueue(value);
        }

        // This method GetBuiltObjects is required because objects could be 
        //  previously models for a delegate creator or a pre-builder.
        //  In that case, we have to resolve the model.
        private bool TryGetBuiltObject(Type type, out object rv)
        {
            // A placeholder resolves to its uninitialized instance, so every request in a cycle
            // shares one object.
            if (builtObjectMapping.TryGetValue(type, out rv))
            {
                DelayedConstructionData constructionData = rv as DelayedConstructionData;
                if (constructionData != null)
                    rv = constructionData.What;
                return true;
            }

            rv = null;
            return false;
        }

        /// <summary>
        /// There are a number of objects added to the buildObjectMapping list that are of type DelayedConstructionData
        /// This function is used to search for these objects when they are needed.
        /// </summary>
        /// <param name="type">The type of DelayedConstructionData object to find</param>
        /// <returns></returns>
        private DelayedConstructionData TryGetConstructionData(Type type)
        {
            object o = null;
            if (builtObjectMapping.TryGetValue(type, out o))
            {
                if (o is DelayedConstructionData)
                    return (DelayedConstructionData)o;
            }
            return null;
        }

        private void ResolveWithBuildObject(Type satisfyingType, object rv)
        {
            if (uberTrace != null)
                uberTrace.ResolveWithBuiltObject(satisfyingType, rv);
        }

        private void ResolveWithLocalSingleton(Type satisfyingType, object singleton)
        {
            if (uberTrace != null)
                uberTrace.ResolveWithLocalSingleton(satisfyingType, singleton);
        }

        private void ResolveWithParentSingleton
        (ContextContainer sfact, Type satisfyingType, object singleton)
        {
            if (uberTrace != null)
                uberTrace.ResolveWithParentSingleton(sfact, satisfyingType, singleton);
        }

        /// <summary>
        /// Pre-built results are reported to the trace through the local-singleton callback.
        /// </summary>
        private void ResolveWithPreBuild(Type satisfyingType, object rv)
        {
            if (uberTrace != null)
                uberTrace.ResolveWithLocalSingleton(satisfyingType, rv);
        }

        /// <summary>
        /// Builds or finds one object for the type. Construction is immediate, but injection is
        /// only queued. Any failure inside is wrapped in ArgumentException.
        /// </summary>
        public object BuildDown(Type type)
        {
            // We might need it later, but lets figure out what the real thing to build is
            Type satisfyingType = contextContainer.GetTypeMapping(type);

            object rv;
            // The requested type is checked before the mapped type, so an argument keyed on an
            // interface wins over its mapping.
            if (TryGetBuiltObject(type, out rv))
            {
                ResolveWithBuildObject(type, rv);
                return rv;
            }

            if (TryGetBuiltObject(satisfyingType, out rv))
            {
                ResolveWithBuildObject(satisfyingType, rv);
                return rv;
            }

            // We check it all here, because if a circular
            //  reference exists, we are in trouble. 
            bool isCircular = false;
            // Found again on the current build stack means a cycle; the position decides later
            // whether it can be broken.
            int indexofPreviousBuild = BuildStackLastIndex(satisfyingType);
            if (indexofPreviousBuild >= 0)
            {
                isCircular = true;
            }

            // This pushes the type onto the stack so we are ready
            //  for everything below this statement
            this.PushBuilt(satisfyingType);

            bool isSingleton = false;
            try
            {
                isSingleton = contextContainer.GetFactoryForSingleton(satisfyingType) != null;

                if (isSingleton)
                {
                    this.singletonCount++;
                    // The depth is taken after PushBuilt, so it is the build-stack index just past
                    // this singleton.
                    this.singletonDepth.Push(BuildDepth);

                    // Ok, we did not have a model available, but is
                    //   this a singleton?  Check it out.
                    if (contextContainer.TryGetLocalService(satisfyingType, out rv))
                    {
                        ResolveWithLocalSingleton(satisfyingType, rv);
                        return rv;
                    }

                    ContextContainer sfact = contextContainer.GetFactoryForSingleton(satisfyingType);
                    if (sfact != contextContainer)
                    {
                        rv = sfact.Get(satisfyingType);
                        ResolveWithParentSingleton(sfact, satisfyingType, rv);
                        return rv;
                    }
                }

                BuildInstanceContext context = new BuildInstanceContext
                                                   (satisfyingType, isSingleton);

                this.contextContainer.PreBuild(context);

                rv = context.Instance;

                if (rv != null)
                {
                    ResolveWithPreBuild(satisfyingType, rv);
                }
                else
                {
                    if (isCircular)
                    {
                        // If the earlier build of this type sits above the innermost singleton
                        // being built, no singleton lies on the cycle to break it, so the cycle
                        // cannot be resolved.
                        int item = singletonDepth.Peek();
                        if (indexofPreviousBuild > item)
                        {
                            throw new InvalidOperationException(
                                String.Format("Unresolvable Circular dependency trying to build non-singleton {0}", type.Name));
                        }

                        if (isSingleton)
                        {
                            try
                            {
                                rv = FormatterServices.GetSafeUninitializedObject(satisfyingType);
                                // Stores the placeholder so the outer build of the same type finds
                                // it and runs the constructor on this instance rather than
                                // creating a second one.
                                builtObjectMapping.Add(satisfyingType, new DelayedConstructionData(rv));
                                return rv;
                            }
                            catch (MemberAccessException mae)
                            {
                                throw new BuildFailedException(String.Format("Unable to create unitialized object for type {0}", satisfyingType.Name), mae);
                            }
                        }
                    }

                    ConstructorInfo ctorInfo = ChooseConstructor(satisfyingType);

                    List<object> parms = GetParameters(satisfyingType, ctorInfo,
                                                       ctorInfo.GetParameters());

                    if (isSingleton)
                    {
                        // A placeholder here means a nested request already handed out this
                        // instance, so the constructor runs on it; the entry is removed so the
                        // record at the end does not hit a duplicate key.
                        DelayedConstructionData ctorData = TryGetConstructionData(satisfyingType);
                        if (ctorData != null)
                        {
                            ctorInfo.Invoke(ctorData.What, parms.ToArray());
                            rv = ctorData.What;
                            builtObjectMapping.Remove(satisfyingType);
                        }
                    }

                    if (rv == null)
                        rv = Activator.CreateInstance(satisfyingType, parms.ToArray());

                    builtObjectsNeedingInjection.Enqueue(rv);
                }

                // We record the singleton so that we can locate it in case
                // there is a loop in the dependency graph.
                if (isSingleton)
                    builtObjectMapping.Add(satisfyingType, rv);

                return rv;
            }
            catch (System.Exception ex)
            {
                // The ArgumentException wrapper does not match the InvalidOperationException
                // handler in GetParameters, so circular-dependency errors from inner parameters
                // reach that handler only from the innermost level.
                throw new ArgumentException(String.Format("Failed to build type {0}", satisfyingType), ex);
            }
            finally
            {
                if (isSingleton)
                {
                    singletonCount--;
                    // Pops must match the pushes in the try block exactly, or later cycle checks
                    // read the wrong depth.
                    singletonDepth.Pop();
                }
                PopBuilt();
            }
        }

        /// <summary>
        /// Arguments come back in declared order; each one is built through BuildDown by its
        /// declared type.
        /// </summary>
        private List<object> GetParameters(Type typeToBuild, MemberInfo mi, ParameterInfo[] parameterInfos)
        {
            List<object> rv = new List<object>();

            foreach (ParameterInfo p in parameterInfos)
            {
                try
                {
                    rv.Add(BuildDown(p.ParameterType));
                }
                catch (InvalidOperationException ex)
                {
                    throw new BuildFailedException(String.Format("Error trying to initialize parameter {0} of {1}.{2}", p.Name, typeToBuild.Name, mi.Name), ex);
                }
            }
            return rv;
        }

        private static ConstructorInfo ChooseConstructor(Type build)
        {
            return BuilderInjectionPointLocator.ChooseConstructor(build);
        }

        /// <summary>
        /// This is used throughout the build operation to track the st of builds and to allow
        /// circular reference commections to find the correct link.
        /// </summary>
        private void PushBuilt(Type type)
        {
            builtTypes.Add(type);
        }

        private void PopBuilt()
        {
            builtTypes.RemoveAt(builtTypes.Count - 1);
        }

        /// <summary>
        /// Gives the last occurrence, meaning the nearest enclosing build of the type, or -1 if
        /// none.
        /// </summary>
        private int BuildStackLastIndex(Type t)
        {
            if (builtTypes.Count > 0)
            {
                return builtTypes.LastIndexOf(t);
            }

            return -1;
        }

        /// <summary>
        /// Depth of the current build stack, pushed types included.
        /// </summary>
        private int BuildDepth
        {
            get { return builtTypes.Count; }
        }
    }
}
