// Stand-in for Microsoft.Practices.ObjectBuilder 1.x: constructs the object, building each constructor parameter by its type.
using System;
using System.Reflection;

namespace Microsoft.Practices.ObjectBuilder
{
    public class CreationStrategy : BuilderStrategy
    {
        public override object BuildUp(IBuilderContext context, Type typeToBuild, object existing, string idToBuild)
        {
            if (existing == null)
            {
                ConstructorInfo constructor = ChooseConstructor(typeToBuild);
                ParameterInfo[] parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Each argument is built by its parameter type alone, with no id;
                    // ObjectBuilder can also pick a parameter's value through a Dependency
                    // attribute on it, which is not read here.
                    arguments[i] = context.HeadOfChain.BuildUp(context, parameters[i].ParameterType, null, null);
                }
                existing = constructor.Invoke(arguments);
                TraceBuildUp(context, typeToBuild, idToBuild, "constructed");
            }
            return base.BuildUp(context, typeToBuild, existing, idToBuild);
        }

        /// <summary>
        /// The constructor marked InjectionConstructor, else the only public one.
        /// </summary>
        private static ConstructorInfo ChooseConstructor(Type typeToBuild)
        {
            if (typeToBuild.IsAbstract)
                throw new ArgumentException(string.Format("Cannot create an instance of abstract type {0}", typeToBuild.FullName));

            ConstructorInfo[] constructors = typeToBuild.GetConstructors();
            foreach (ConstructorInfo constructor in constructors)
            {
                if (Attribute.IsDefined(constructor, typeof(InjectionConstructorAttribute)))
                    return constructor;
            }
            if (constructors.Length == 1)
                return constructors[0];

            throw new ArgumentException(string.Format("Type {0} has {1} public constructors and none is marked InjectionConstructor", typeToBuild.FullName, constructors.Length));
        }
    }
}
