using System;
using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Attributes
{
    /// <summary>
    /// The DependencyHintAttribute is used to indicate to the ObjectFactory that the target type has a dependency on one
    /// or more other types.  This allows for the static generation of DelegateCreators that have no default constructor
    /// to not cause circular references, and allows ObjectFactory to assure that model objects are built in the correct
    /// order.
    /// 
    /// This is really only required to guarantee proper model build order for DelegateCreator Constructs.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class DependencyHintAttribute : Attribute
    {
        /// <summary>
        /// The type the attributed class depends on.
        /// </summary>
        private readonly Type dependentOn;

        /// <summary>
        /// Creates an instance of the DependencyHintAttribute with a dependeciesIdentifier parameter.  This constructor is
        /// for future expansion where we may have something other than a type to express the dependency
        /// </summary>
        /// <param name="dependentOn"></param>
        public DependencyHintAttribute(Type dependentOn)
        {
            this.dependentOn = dependentOn;
        }

        /// <summary>
        /// Implementation contains the dependeciesIdentifier string that was passed into the constructor.
        /// </summary>
        public Type DependentOn
        {
            get { return this.dependentOn; }
        }
    }
}
