using System;
using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Attributes
{
    /// <summary>
    /// The UsingAttribute is used to indicate that a class uses an instance of a type.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public class UsingAttribute : Attribute
    {
        /// <summary>
        /// The arguments are not stored, so the attribute carries no data at runtime.
        /// </summary>
        public UsingAttribute(string propertyName, params Type[] service)
        {
        }
    }

    /// <summary>
    /// The UsingContextAttribute is used to indicate that a class uses an instance of a type, sourced from a specific context.
    /// </summary>
    public class UsingContextAttribute : Attribute
    {
        /// <summary>
        /// The arguments are not stored either.
        /// </summary>
        public UsingContextAttribute(Type target, params Type[] service)
        {
        }
    }

    /// <summary>
    /// The AutoContext Attribute is used to signal the ObjectFactory that when the context is created, an instance of the
    /// context member (property, method or field) must be created along side the context, and the result of the build
    /// placed in the returnvalue of the property or method, or the content of the field.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [Obsolete]
    public class AutoContextAttribute : Attribute
    {
        /// <summary>
        /// The attribute is marked obsolete.
        /// </summary>
        private readonly Type contextToCreate;

        /// <summary>
        /// Creates an instance of the AutoContextAttribute class with a contextToCreate parameter.  It is an error to supply
        /// a context type that doesn't match the return value of the property or method, or type of the field.
        /// </summary>
        /// <param name="contextToCreate"></param>
        public AutoContextAttribute(Type contextToCreate)
        {
            this.contextToCreate = contextToCreate;
        }

        /// <summary>
        /// Implementation contains the type passed into the constructor.  It is the context type to create automatically.
        /// </summary>
        public Type ContextToCreate
        {
            get { return this.contextToCreate; }
        }
    }

    /// <summary>
    /// The BuildAttribute is used to tag a property with instructions on when to build.  Post
    /// build is the only legal construction time.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class BuildAttribute : Attribute
    {
        private readonly CreationRules when;

        /// <summary>
        /// Without a rule the member is built when the context is created.
        /// </summary>
        public BuildAttribute() : this(CreationRules.OnContextCreation)
        {
        }

        /// <summary>
        /// Creates an instance of the BuildAttribute class.
        /// </summary>
        /// <param name="when">When to build</param>
        public BuildAttribute(CreationRules when)
        {
            this.when = when;
        }

        /// <summary>
        /// Implementation contains the enum value passed into the constructor.  It is the description of when to automatically
        /// create a context member.
        /// </summary>
        public CreationRules When
        {
            get { return this.when; }
        }
    }

    [Obfuscation(Exclude = true)]
    public class ParentAttribute : Attribute
    {
        /// <summary>
        /// The parent context type.
        /// </summary>
        private readonly Type parent;

        public ParentAttribute(Type parent)
        {
            this.parent = parent;
        }

        public Type Parent
        {
            get { return this.parent; }
        }
    }

    [Obfuscation(Exclude = true)]
    public class OverrideAttribute : Attribute
    {
        /// <summary>
        /// The type whose member definition this one replaces.
        /// </summary>
        private readonly Type type;

        public OverrideAttribute(Type type)
        {
            this.type = type;
        }

        public Type Type
        {
            get { return this.type; }
        }
    }
}
