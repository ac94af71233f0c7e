using System.Reflection;
namespace Daldarix.ObjectPanarchy.Panarchy.Attributes
{
    [Obfuscation(Exclude = true)]
    public enum CreationRules
    {
        /// <summary>
        /// The default rule.
        /// </summary>
        OnDemand,
        OnContextCreation,
        OnThreadInitializeFromParent
    }
}
