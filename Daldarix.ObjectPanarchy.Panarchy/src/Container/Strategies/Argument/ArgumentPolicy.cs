/*
 * Wraps a fixed object as an argument policy whose Get returns it unchanged. Mapped<T> describes a
 * type mapping taken from an object: T is the source type and the object's runtime type is the
 * target.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Container.Strategies.Argument
{
	using Misc;
	using Microsoft.Practices.ObjectBuilder;
	using System;

	public class ArgumentPolicy : IArgumentPolicy
    {
        private object what;
        public ArgumentPolicy(object what)
        {
            this.what = what;
        }

        public object Get()
        {
            return what;
        }
    }

    public abstract class Mapped
    {
        public abstract Type MappedFrom { get; }
        public abstract Type MappedTo { get; }
        public abstract object MappedObject { get; }
    }

public class Mapped<T> : Mapped
    {
        private readonly T what;
        private Type type;

        public Mapped(T what)
        {
            this.what = what;
            // The runtime type is captured once here, and a null value throws
            // NullReferenceException. Example: new Mapped<IList>(new ArrayList()) maps from IList
            // to ArrayList.
            type = what.GetType();
        }

        public override Type MappedFrom
        {
            get { return typeof (T); }
        }

        public override object MappedObject
        {
            get { return what; }
        }

        public override Type MappedTo
        {
            get { return type; }
        }
    }
}
