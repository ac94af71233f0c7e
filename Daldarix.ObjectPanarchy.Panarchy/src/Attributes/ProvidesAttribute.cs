using System;
using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Attributes
{
    /// <summary>
    /// The ProvidesAttribute is used to indicate that the class to which it is attached is the default implementation
    /// for the provided type.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [AttributeUsage(AttributeTargets.All,
     AllowMultiple = true)]
    public class ProvidesAttribute : Attribute
    {
        /// <summary>
        /// The attribute allows multiple uses, so one class can provide several types.
        /// </summary>
        private readonly Type providedType;

        /// <summary>
        /// Creates an instance of the ProvidesAttribute class with the providedType parameter.
        /// The providedType parameter is the type of object that the type to which the ProvidesAttribute is attached to
        /// will provide by default.
        /// </summary>
        /// <param name="providedType">Type</param>
        public ProvidesAttribute(Type providedType)
        {
            this.providedType = providedType;
        }

        /// <summary>
        /// Implementation contains the provided type passed into the constructor of the class.  It represents the interface
        /// or base class that the class to which the ProvidesAttribute is attached provides.
        /// </summary>
        public Type ProvidedType
        {
            get { return providedType; }
        }
    }
}
