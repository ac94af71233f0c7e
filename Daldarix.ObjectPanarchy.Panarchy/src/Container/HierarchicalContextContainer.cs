/*
 * Runs a tree of containers in which each one creates child contexts, tracks them, resolves
 * auto-context entries by building fresh children, and tears its subtree down depth first. Every
 * child made by CreateContext is recorded twice: weakly for searches and strongly to keep it
 * alive. An auto-built child drops its strong entry so it can be collected. Disposing first
 * disposes the live children, then unlinks this container from its parent and hands the collected
 * list of disposed containers up to the nearest ancestor that is itself disposing. ContextsChanged
 * is raised each time a child is created.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using Microsoft.Practices.ObjectBuilder;
	using Misc;
	using Threads;

	/// <summary>
	/// Builds component objects in a hieracrhical context. Provides support for IContext interface with
	/// CreateChildContext method. This allows the creation of child contexts that inherit from their parent.
	/// </summary>    
	[Obfuscation(Exclude = true)]
    public class HierarchicalContextContainer : ContextContainer, IHierarchicalContext, IHierarchicalContextDebugInterface
    {
        /// <summary>
        /// Set only on the Dispose(true) path. Once it is true, descendant searches skip this
        /// container and CheckDisposed throws.
        /// </summary>
        private bool disposed;

        #region Constructor

        public override string ToString()
        {
            return string.Format("{0} #{1}", this.GetType().Name, this.GetHashCode());
        }

        #endregion

        #region Child context creation

        public TContextName CreateChildContext<TContextName>()
            where TContextName : class, IContext 
        {
            CheckDisposed();
            return CreateContext(typeof (TContextName), true) as TContextName;
        }

        /// <summary>
        /// Every context created here is tracked twice: weakly for searching and strongly in
        /// children, so the strong list keeps children alive until they are disposed.
        /// </summary>
        internal override IContext CreateContext(Type t, bool buildAutos)
        {
            // The cast throws InvalidCastException if the base builds any other container type.
            var item = (HierarchicalContextContainer)base.CreateContext(t, buildAutos);
            weakChildren.Add(new WeakReference(item));
            children.Add(item);
            // The event is raised after both lists are updated, so handlers that search
            // descendants already see the new child.
            OnContextsChanged();
            return item;
        }

        #endregion

        #region Overriden method implementations

        protected override T GetInternal<T>(IContextEntryDefinition entry)
        {
            // Auto-context entries bypass the base lookup and get a fresh child context on each
            // request.
            if (entry.IsAutoContextEntry)
            {
                return BuildAutoContext<T>(entry);
            }
            return base.GetInternal<T>( entry);
        }

        protected override void OnPoliciesAdded()
        {
            // The default coordinator is added only when no IThreadCoordinator mapping exists, so
            // a mapping already set by the policies keeps priority.
            if (GetMappingIfExists(typeof(IThreadCoordinator)) == null)
            {
                CreateMapping((typeof(ThreadCoordinator)), typeof (IThreadCoordinator));
                RegisterService<ThreadCoordinator>(); 
            }
        }

        protected override void OnAddSingleton(Type type, object value)
        {
            base.OnAddSingleton(type, value);
            var that = value as IHierarchicalContextAware;
            if (that != null)
            {
                that.SetHierarchicalContext(this);
            }
        }

        #endregion

        /// <summary>
        /// Each call creates a new child context that is tracked only weakly, so it can be
        /// collected once unused.
        /// </summary>
        private T BuildAutoContext<T>(IContextEntryDefinition entry)
        {
            // CreateContext adds the child to both lists and raises ContextsChanged. Removing the
            // strong entry right after leaves only the weak one.
            var context = CreateContext(entry.AutoContextType, true);
            children.Remove(context);
            return context.Get<T>();
        }

        #region Find Descendent Contexts

        public ICollection<TContextName> FindAllDescendentsInclusive<TContextName>()
            where TContextName : class, IContext
        {
            // Throws on a disposed or disposing root. Disposed descendants are simply skipped
            // along with their subtrees.
            CheckDisposed();
            var result = new List<TContextName>();
            FindAllDescendentsRecursively(ref result);
            return result;
        }

        private void FindAllDescendentsRecursively<TContextName>( ref List<TContextName> results)
            where TContextName : class, IContext
        {
            if (disposed)
            {
                return;
            }
            // The check uses the runtime type, so any container class implementing TContextName is
            // included: the root first, then the descendants depth first in the order they were
            // added.
            if (typeof (TContextName).IsAssignableFrom(GetType()))
            {
                results.Add(this as TContextName);
            }
            foreach (WeakReference weakReference in weakChildren)
            {
                // Collected children are skipped, but their weak references stay in the list until
                // Children compacts it.
                if (!weakReference.IsAlive)
                {
                    continue;
                }

                var child = weakReference.Target as HierarchicalContextContainer;

                if (child != null)
                {
                    child.FindAllDescendentsRecursively(ref results);
                }
            }
        }

        /// <summary>
        /// Walks up through Parent with no disposed check, adding each container that implements
        /// TContextName, nearest first.
        /// </summary>
        private void AddAllAncestorsInclusive<TContextName>(ICollection<TContextName> result)
            where TContextName : class, IContext
        {
            var retv = this as TContextName;
            if (retv != null)
            {
                result.Add(retv);                
            }
            if (HierParent != null)
            {
                HierParent.AddAllAncestorsInclusive(result); 
            }
        }

        public ICollection<TContextName> FindAllAncestorsInclusive<TContextName>()
            where TContextName : class, IContext
        {
            var result = new List<TContextName>();
            AddAllAncestorsInclusive(result);
            return result;
        }

        #endregion

        private event EventHandler<EventArgs> internalContextsChanged; 

        /// <summary>
        /// Handlers are held weakly; the weak wrapper unhooks itself once its target is collected,
        /// and remove detaches the wrapper of the handler.
        /// </summary>
        public event EventHandler<EventArgs> ContextsChanged
        {
            add { internalContextsChanged += value.MakeWeak((eh) =>{ internalContextsChanged -= eh; });}
            remove { internalContextsChanged -= internalContextsChanged.FindWeak(value); }
        }

        /// <summary>
        /// Parent must be null or a HierarchicalContextContainer; any other parent type makes this
        /// cast throw.
        /// </summary>
        private HierarchicalContextContainer HierParent
        {
            get { return (HierarchicalContextContainer) this.Parent; }
        }

        private void OnContextsChanged()
        {
            if (internalContextsChanged != null)
                internalContextsChanged(this, EventArgs.Empty);
        }

        #region Children Tracking

        /// <summary>
        /// The weak entries feed searches, enumeration and disposal. The strong entries only keep
        /// explicitly created children reachable.
        /// </summary>
        private List<WeakReference> weakChildren = new List<WeakReference>();
        private List<IContext> children = new List<IContext>();

        /// <summary>
        /// Returns a list of all child contexts. Note that this method holds onto the returned list and is slow so
        /// do not call it frequently when the number of child contexts is anticipated to be large.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IContext> Children()
        {
            // Both lists are rebuilt from the live weak entries. Dead entries are dropped, and any
            // live auto-built child that was held only weakly is now held strongly as well.
            var newWeakChildren = new List<WeakReference>();
            var newChildren = new List<IContext>();
            foreach (WeakReference wr in weakChildren)
            {
                if (!wr.IsAlive)
                {
                    continue;
                }
                
                var child = (IHierarchicalContext) wr.Target;
                newChildren.Add(child);
                newWeakChildren.Add(wr);
            }
            weakChildren = newWeakChildren;
            children = newChildren;
            // The returned list is the same instance now stored as children, so changes the caller
            // makes to it affect this container.
            return newChildren;
        }


        #endregion
        public void BuildAutoCreateInstances()
        {
            this.BuildOnCreationMembers();
        }


        #region Dispose Stuff.

        /// <summary>
        /// Equality needs both the context type and the context instance to match. GetHashCode
        /// throws NullReferenceException if either field is null.
        /// </summary>
        protected struct ContextEntry
        {
            public Type ContextType;
            public IContext Context;

            public ContextEntry(Type contextType, IContext context)
            {
                ContextType = contextType;
                Context = context;
            }

            public override bool Equals(object obj)
            {
                if (obj is ContextEntry)
                {
                    var that = (ContextEntry)obj;
                    return that.ContextType == ContextType && that.Context == Context;                    
                }
                return false;
            }

            public override int GetHashCode()
            {
                return ContextType.GetHashCode() ^ Context.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("ContextEntry: {0} #{2:0X} as {1}", Context.GetType().Name, ContextType.GetType().Name, Context.GetHashCode());
            }
        }

        /// <summary>
        /// isDisposing stays true after Dispose, so CheckDisposed keeps throwing and ChildDisposed
        /// keeps collecting into allChildren.
        /// </summary>
        private bool isDisposing;
        private List<IHierarchicalContext> allChildren;
        protected override void Dispose(bool isDisposeCallIeNotFinalizing)
        {
            if (disposed)
            {
                return;
            }
            // The finalizer path skips all child handling and goes straight to the base.
            if (isDisposeCallIeNotFinalizing)
            {
                isDisposing = true;
                this.allChildren = new List<IHierarchicalContext>();
                // Live children are copied first because each child's Dispose removes itself from
                // this container's lists, which would break iteration over weakChildren.
                var copy = new List<IHierarchicalContext>();
                foreach (var wr in weakChildren)
                {
                    if (wr.IsAlive)
                    {
                        copy.Add((IHierarchicalContext)wr.Target);
                    }
                }
                foreach (IHierarchicalContext child in copy)
                {
                    // Each child reports its subtree back through ChildDisposed while isDisposing
                    // is set here, so allChildren grows with every descendant. Example: disposing
                    // A with child B and grandchild C gives B the list [C, B]. That list is
                    // appended to A's, and then A is added, giving [C, B, A].
                    child.Dispose();
                }

                this.allChildren.Add(this);
                if (this.HierParent != null)
                {
                    this.HierParent.children.Remove(this);
                    // Unlinking from both of the parent's lists lets the parent's later searches
                    // and disposal ignore this container.
                    this.HierParent.weakChildren.RemoveAll(wr => wr.Target == this);
                    // If the parent is not itself disposing, ChildDisposed forwards the list
                    // further up to the first ancestor that is. With no such ancestor, the list is
                    // dropped.
                    this.HierParent.ChildDisposed(this.allChildren);
                }
                this.disposed = true;
            }

            base.Dispose(isDisposeCallIeNotFinalizing);
        }



        private void ChildDisposed(IEnumerable<IHierarchicalContext> container)
        {
            if (isDisposing)
            {
                allChildren.AddRange(container);
            }
            else
            {
                if (HierParent != null)
                    HierParent.ChildDisposed(container);
            }
        }

        private void CheckDisposed()
        {
            // Also throws while disposal is in progress, so CreateChildContext and descendant
            // searches refuse to run during teardown.
            if (disposed || isDisposing)
            {
                throw new ObjectDisposedException("HierarchicalContextContainer");
            }
        }
        #endregion
    }


}
