/*
 * An ObjectBuilder policy that supplies a single object through Get.
 */
using Microsoft.Practices.ObjectBuilder;
namespace Daldarix.ObjectPanarchy.Panarchy.Container.Strategies.Argument
{
    public interface IArgumentPolicy : IBuilderPolicy
    {
        object Get();
    }
}
