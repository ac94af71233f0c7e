/*
 * Declares a factory that turns a property, a field or a member name, plus a
 * PropertySourceDelegate, into an IValueProducer typed by T; the adapter context binds it to
 * CodeGenBasedComponentPropertyAccessorFactory.
 */
using System.Reflection;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IComponentPropertyAccessorFactory
    {
        IValueProducer BuildComponentAccessor<T>(PropertyInfo propertyInfo, PropertySourceDelegate sourceDelegate);
        /// <summary>
        /// This overload differs from the one above only by the added invGamma flag.
        /// </summary>
        IValueProducer BuildComponentAccessor<T>(PropertyInfo propertyInfo, PropertySourceDelegate sourceDelegate, bool invGamma);
        IValueProducer BuildComponentAccessor<T>(FieldInfo fieldInfo, PropertySourceDelegate sourceDelegate);
        /// <summary>
        /// These overloads name the member as a string instead of passing reflection info.
        /// </summary>
        IValueProducer BuildComponentAccessor<T>(string name, PropertySourceDelegate sourceDelegate);
        IValueProducer BuildComponentAccessor<T>(string name, PropertySourceDelegate sourceDelegate, bool invGamma);
    }
}
