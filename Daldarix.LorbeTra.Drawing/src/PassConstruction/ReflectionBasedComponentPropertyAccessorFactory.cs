/*
 * Turns a member name on type T into a shader value producer. A public property is looked up first
 * and a public field second. Either way a ComponentPropertyValueProducer is built from T, the
 * member's name and the source delegate. A name that matches neither throws ApplicationException.
 */
using System;
using System.Reflection;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class ReflectionBasedComponentPropertyAccessorFactory : IComponentPropertyAccessorFactory
    {
        public IValueProducer BuildComponentAccessor<T>(String name, PropertySourceDelegate sourceDelegate)
        {
            return BuildComponentAccessor<T>(name, sourceDelegate, false);
        }

        /// <summary>
        /// GetProperty and GetField take the name as written and match it case-sensitively, seeing
        /// public members only.
        /// </summary>
        public IValueProducer BuildComponentAccessor<T>(String name, PropertySourceDelegate sourceDelegate, bool invGamma)
        {
            PropertyInfo propertyInfo = typeof(T).GetProperty(name);
            if (propertyInfo != null)
            {
                return BuildComponentAccessor<T>(propertyInfo, sourceDelegate, invGamma);
            }

            FieldInfo fieldInfo = typeof(T).GetField(name);
            if (fieldInfo != null)
            {
                return BuildComponentAccessor<T>(fieldInfo, sourceDelegate);
            }

            throw new ApplicationException("Could not find Property or Field to build shader accessor.");
        }

        /// <summary>
        /// The producer is built from the property's name alone, and invGamma is not passed on.
        /// </summary>
        public IValueProducer BuildComponentAccessor<T>(PropertyInfo propertyInfo, PropertySourceDelegate sourceDelegate, bool invGamma)
        {
            return new ComponentPropertyValueProducer(typeof(T), propertyInfo.Name, sourceDelegate);
        }

        public IValueProducer BuildComponentAccessor<T>(PropertyInfo propertyInfo, PropertySourceDelegate sourceDelegate)
        {
            return new ComponentPropertyValueProducer(typeof(T), propertyInfo.Name, sourceDelegate);
        }

        public IValueProducer BuildComponentAccessor<T>(FieldInfo fieldInfo, PropertySourceDelegate sourceDelegate)
        {
            return new ComponentPropertyValueProducer(typeof(T), fieldInfo.Name, sourceDelegate);
        }
    }
}
