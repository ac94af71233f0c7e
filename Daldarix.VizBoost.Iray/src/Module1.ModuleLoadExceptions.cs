/*
 * Helpers that each throw a module-load exception and never return normally, plus one that adds a
 * handler to the module uninitializer list.
 */
using System;

internal partial class Module1
{
    internal static void InvokeAsNested(Exception innerException, Exception nestedException)
    {
        // The exception carries both the one that failed the load and the one raised during
        // cleanup.
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }
}
