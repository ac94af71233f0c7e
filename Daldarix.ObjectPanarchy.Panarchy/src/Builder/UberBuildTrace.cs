/*
 * Records build activity for tracing. One shared instance is made by the static constructor, but
 * the constructor is public, so further instances each keep their own state. Each instance keeps a
 * stack of BuildNode objects that starts with a Root node, a stack of pending BuildAction records,
 * and a map from BuildKey to node. BuildTransaction.Build calls BuildCalled before it builds and
 * BuildDone in its finally block, so the pending stack grows and shrinks with nested builds.
 * ParentRequestsService attaches an Explicit BuildReference to whichever node is current.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Container;
namespace Daldarix.ObjectPanarchy.Panarchy.Builder
{
    public class UberBuildTrace
    {
        static readonly UberBuildTrace instance;
        /// <summary>
        /// The static constructor runs once, before the type is first used, so Instance always
        /// returns the same object.
        /// </summary>
        static UberBuildTrace()
        {
            instance = new UberBuildTrace();
        }
        public static UberBuildTrace Instance
        {
            get { return UberBuildTrace.instance; }
        }

        private object lockobject = new object();
        
        private Dictionary<BuildKey, BuildNode> dictionary = new Dictionary<BuildKey, BuildNode>();

        private readonly Stack<BuildNode> buildStack = new Stack<BuildNode>();

        /// <summary>
        /// Pushing the Root node here means Current has a node to peek from the start, and
        /// ParentRequestsService can add to it.
        /// </summary>
        public UberBuildTrace()
        {
            BuildNode node = new BuildNode(BuildCause.Root);
            this.buildStack.Push(node);
        }

        #region GetData

        /// <summary>
        /// Finds the node for an object by its runtime type and hash code, and creates and stores
        /// an Unknown node the first time that key is seen. Repeated calls with the same object
        /// therefore return the same node.
        /// </summary>
        private BuildNode GetData(object what)
        {
            BuildKey key = new BuildKey(what);

            BuildNode data;
            if (!dictionary.TryGetValue(key, out data))
            {
                data = new BuildNode(BuildCause.Unknown);
                dictionary[key] = data;
            }

            return data;
        }
        #endregion
        /// <summary>
        /// Only builds a node linked to its parent. It is neither pushed onto the build stack nor
        /// stored in the map.
        /// </summary>
        public BuildNode CreateVacantNode(BuildNode parent, BuildCause cause)
        {
            return new BuildNode(parent, cause);
        }
        
        public BuildNode CreateVacantNode(BuildNode parent, BuildCause cause, MemberInfo info)
        {
            return new BuildNode(parent, cause, info);
        }

        /// <summary>
        /// A null result throws NullReferenceException, because BuildKey calls GetType on it. The
        /// reference records the requested type, which can differ from the result's runtime type.
        /// </summary>
        public void ParentRequestsService(Type type, object result)
        {

            BuildReference reference = new BuildReference(type, new BuildKey(result), BuildCause.Explicit);
            this.Current.Children.Add(reference);
        }

        private BuildNode Current
        {
            get { return buildStack.Peek(); }
        }

        #region Internal Events
        /// <summary>
        /// Calls must pair with BuildCalled in last-in, first-out order. A mismatched action throws
        /// InvalidOperationException and leaves the stack unchanged, and an empty stack makes Peek
        /// throw.
        /// </summary>
        internal void BuildDone(BuildAction ba)
        {
            if (this.pending.Peek() != ba)
            {
                throw new InvalidOperationException(String.Format("Error trying to pop build action {0}", ba));
            }
            pending.Pop();
        }

        private readonly Stack<BuildAction> pending = new Stack<BuildAction>();

        internal BuildAction BuildCalled(Type type, Dictionary<Type, object> arguments)
        {
            BuildAction rv = new BuildAction(type, arguments);
            pending.Push(rv);
            return rv;
        }

        /// <summary>
        /// BuildTransaction calls these hooks when a request is met from an object it already has.
        /// None of them changes any state.
        /// </summary>
        public void ResolveWithBuiltObject(Type type, object rv)
        {
        }

        public void ResolveWithLocalSingleton(Type type, object rv)
        {
        }

        public void ResolveWithParentSingleton(ContextContainer sfact, Type type, object singleton)
        {
        }
        #endregion

    }
    #region BuildAction
    /// <summary>
    /// Holds the type and the arguments of one Build call. BuildDone compares these by reference
    /// only.
    /// </summary>
    class BuildAction
    {
        private readonly Type type;
        private readonly Dictionary<Type,object> arguments;

        public BuildAction(Type type, Dictionary<Type, object> arguments)
        {
            this.type = type;
            this.arguments = arguments;
        }
    }
    #endregion  BuildAction

    public class BuildReference
    {
        private Type requestedType;
        private BuildKey objectKey;
        private BuildCause cause;

        public BuildReference(Type requestedType, BuildKey objectKey, BuildCause cause)
        {
            this.requestedType = requestedType;
            this.objectKey = objectKey;
            this.cause = cause;
        }

    }
    /// <summary>
    /// Creator is null for a node made with the cause-only constructor, such as the Root node.
    /// Children collects the references added while this node is current.
    /// </summary>
    public class BuildNode
    {
        private readonly BuildNode creator;
        private readonly BuildCause cause;
        private readonly MemberInfo member;
        private readonly List<BuildReference> children = new List<BuildReference>();
        public BuildNode(BuildCause cause)

        {
            this.cause = cause;
        }
        public BuildNode(BuildNode creator, BuildCause cause)
        {
            this.creator = creator;
            this.cause = cause;
        }

        public BuildNode(BuildNode creator, BuildCause cause, MemberInfo member)
        {
            this.creator = creator;
            this.cause = cause;
            this.member = member;
        }
        public MemberInfo Member
        {
            get { return this.member; }
        }
        public BuildCause Cause
        {
            get { return this.cause; }
        }
        public BuildNode Creator
        {
            get { return this.creator; }
        }
        public List<BuildReference> Children
        {
            get { return this.children; }
        }

    }

    /// <summary>
    /// Identifies an object by its runtime type and hash code, not by reference. Two distinct
    /// objects of the same type with equal hash codes give equal keys. The constructor throws
    /// NullReferenceException on null.
    /// </summary>
    public struct BuildKey
    {
        private readonly Type type;
        private readonly int hash;

        public BuildKey(object what)
        {
            this.type = what.GetType();
            this.hash = what.GetHashCode();
        }

        public Type Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Any non-BuildKey argument returns false. Otherwise a key matches only if both the hash
        /// and the type match, consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is BuildKey == false)
                return false;

            BuildKey item = (BuildKey)obj;
            return item.hash == this.hash && item.Type == this.Type;

        }

        public override int GetHashCode()
        {
            return this.hash;
        }

        public override string ToString()
        {
            // For example, a type Foo in namespace N with hash 255 gives "Foo:#FF N.Foo". A hash
            // of -1 prints as FFFFFFFF.
            return String.Format("{0}:#{1:X} {2}", this.Type.Name, this.hash, this.Type.FullName);
        }
    }
}
