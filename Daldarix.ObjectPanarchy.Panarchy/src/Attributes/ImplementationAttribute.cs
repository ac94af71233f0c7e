using System;
using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Attributes
{
    /// <summary>
    /// The ImplementationAttribute is used to indicate to the ObjectFactory that a request for the TypeRequested should be met
    /// with an implementation of a different type.  When the Instance is returned, the ImplementationAttribute
    /// will be dereferenced.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ImplementationAttribute : Attribute
    {
        private readonly Type type;
        /// <summary>
        /// If not set, creation is OnDemand.
        /// </summary>
        private CreationRules create = CreationRules.OnDemand;

        private bool @default = false;

        /// <summary>
        /// Creates an instance of the  attribute.
        /// </summary>
        /// <param name="type"></param>
        public ImplementationAttribute(Type type)
        {
            this.type = type;
        }
        public CreationRules Create
        {
            get
            {
                return this.create;
            }
            set
            {
                this.create = value;
            }
        }
        public Type Type
        {
            get { return type; }
        }

        public bool Default
        {
            get
            {
                return this.@default;
            }
            set
            {
                this.@default = value;
            }
        }
    }
}
