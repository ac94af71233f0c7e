using System;

namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
    public interface IContextPolicies
    {
        void RegisterService(Type final);

        /// <summary>
        /// The instance of a registered service type is kept in the application context, so all
        /// contexts below it share one.
        /// </summary>
        void RegisterApplicationService(Type final);

        /// <summary>
        /// Requests for fromType are met with toType.
        /// </summary>
        void SetTypeMapping(Type fromType, Type toType);
    }
}
