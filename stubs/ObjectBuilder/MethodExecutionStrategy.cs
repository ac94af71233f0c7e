// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: calls the public InjectionMethod methods of the built object.
using System;
using System.Reflection;

namespace Microsoft.Practices.ObjectBuilder
{
    public class MethodExecutionStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            if (existing != null)
            {
                foreach (MethodInfo method in existing.GetType().GetMethods())
                {
                    if (!Attribute.IsDefined(method, typeof(InjectionMethodAttribute)))
                        continue;

                    ParameterInfo[] parameters = method.GetParameters();
                    var arguments = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // Arguments are built by parameter type alone, with no id; Dependency
                        // attributes on the parameters, which ObjectBuilder reads, are ignored
                        // here.
                        arguments[i] = context.HeadOfChain.BuildUp(context, parameters[i].ParameterType, null, null);
                    }
                    method.Invoke(existing, arguments);
                }
            }
            return base.BuildUp(context, typeToBuild, existing, idToBuild);
        }
    }
}
