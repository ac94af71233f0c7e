/*
 * Creates context implementations for context interfaces and reports whether a type is a context
 * interface.
 */
using System;
namespace Daldarix.ObjectPanarchy.Panarchy.Container
{
    public interface IContextFactory
    {
        IContext GetContextImplementation(Type contextInterface, IContext currentContext, bool buildAutos);

        bool IsContextInterface(Type testType);

    }
}
