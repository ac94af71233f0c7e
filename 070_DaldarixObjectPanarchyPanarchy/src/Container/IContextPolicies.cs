using System;

namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
    public interface IContextPolicies
    {
        void RegisterService(Type final);

        /// <summary>
        /// Requests for fromType are met with toType.
        /// </summary>
        void SetTypeMapping(Type fromType, Type toType);
    }
}
