// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: locator key made of a type and an optional id.
using System;

namespace Microsoft.Practices.ObjectBuilder
{
    public sealed class DependencyResolutionLocatorKey : IEquatable<DependencyResolutionLocatorKey>
    {
        private readonly Type type;
        private readonly string id;

        public DependencyResolutionLocatorKey(Type type, string id)
        {
            this.type = type;
            this.id = id;
        }

        public Type Type
        {
            get { return type; }
        }

        public string ID
        {
            get { return id; }
        }

        public bool Equals(DependencyResolutionLocatorKey other)
        {
            return other != null && other.type == type && other.id == id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DependencyResolutionLocatorKey);
        }

        public override int GetHashCode()
        {
            int hash = type == null ? 0 : type.GetHashCode();
            return id == null ? hash : hash * 31 + id.GetHashCode();
        }
    }
}
