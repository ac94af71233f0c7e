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
        OnThreadInitializeFromParent,

        /// <summary>
        /// A property that gives a new object on every access, as a Create method does; the
        /// context keeps no instance.
        /// </summary>
        NewAlways,

        /// <summary>
        /// One instance for the application context (the context below the root) and every
        /// context under it; each context that declares the member gets that same instance.
        /// </summary>
        InstancePerApplicationContext,

        /// <summary>
        /// Built when the context is created, after all members built with OnContextCreation.
        /// </summary>
        AssignLast,

        /// <summary>
        /// Built on first request only.
        /// </summary>
        Explicit = OnDemand,
        IfRequired = OnDemand,
        OnServiceResolve = OnDemand,
        OnlyAccessedWithImmediateExecution = OnDemand,
        Never = OnDemand,

        /// <summary>
        /// One instance per declaring context, which is what every property gets by default.
        /// </summary>
        Singleton = OnDemand,
        Single = OnDemand,
        SingleChild = OnDemand,
        SingleInstancePerParent = OnDemand,
        AllInScope = OnDemand,
        AngularChildren = OnDemand,

        /// <summary>
        /// Built together with the context, even when nothing asks for it.
        /// </summary>
        Always = OnContextCreation,
        Eager = OnContextCreation,
        Create = OnContextCreation,
        AfterSiteCreation = OnContextCreation,
        TopMost = OnContextCreation
    }
}
