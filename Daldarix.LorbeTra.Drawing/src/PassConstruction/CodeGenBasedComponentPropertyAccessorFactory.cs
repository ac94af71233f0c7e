/*
 * Builds IValueProducer objects that copy one member of a component of type T into a
 * ShaderConstantWriteContext. A member name resolves to a public property first, then a public
 * field, and either way a DynamicMethod is emitted whose IL casts the incoming object to T, reads
 * the member and calls the best-matching SetCurrentParameter overload on the writer. Each producer
 * pairs that emitted writer with a PropertySourceDelegate: Produce fetches a value from the
 * context and writes it only when it is a T. The inverse-gamma option applies to properties only.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class CodeGenBasedComponentPropertyAccessorFactory : IComponentPropertyAccessorFactory
    {
        public IValueProducer BuildComponentAccessor<T>(string name,
            PropertySourceDelegate sourceDelegate)
        {
            return BuildComponentAccessor<T>(name, sourceDelegate, false);
        }

        public IValueProducer BuildComponentAccessor<T>(string name,
            PropertySourceDelegate sourceDelegate, bool tryInvGamma)
        {
            // Properties win over fields of the same name; both lookups use no binding flags, so
            // only public members are found.
            var propInfo = typeof(T).GetProperty(name);
            if (propInfo != null)
            {
                return BuildComponentAccessor<T>(propInfo, sourceDelegate, tryInvGamma);
            }
            var fieldInfo = typeof(T).GetField(name);
            if (fieldInfo != null)
            {
                return BuildComponentAccessor<T>(fieldInfo, sourceDelegate);
            }
            // Reached when T has neither a public property nor a public field with this name, so
            // the failure happens at build time rather than on Produce.
            throw new ApplicationException("Could not find Property or Field to build shader accessor.");
        }

        public IValueProducer BuildComponentAccessor<T>(PropertyInfo propertyInfo,
            PropertySourceDelegate sourceDelegate)
        {
            return BuildComponentAccessor<T>(propertyInfo, sourceDelegate, false);
        }

        public IValueProducer BuildComponentAccessor<T>(PropertyInfo propertyInfo,
            PropertySourceDelegate sourceDelegate, bool tryInvGamma)
        {
            // The accessor is emitted once here, so the reflection and IL cost is paid when the
            // producer is built, not on each Produce call.
            var writer = new ComponentAccessorDoubleDelegate<T>(
                sourceDelegate, ConstructObjectPropertyAccessor<T>(propertyInfo, tryInvGamma));
            return writer;
        }

        public IValueProducer BuildComponentAccessor<T>(FieldInfo fieldInfo,
            PropertySourceDelegate sourceDelegate)
        {
            var writer = new ComponentAccessorDoubleDelegate<T>(
                sourceDelegate, ConstructObjectFieldAccessor<T>(fieldInfo));
            return writer;
        }

        public class ComponentAccessorDoubleDelegate<T> : IValueProducer
        {
            private readonly PropertySourceDelegate sourceDelegate;
            private readonly ObjectWriterDelegate objectDelegate;

            public ComponentAccessorDoubleDelegate(PropertySourceDelegate sourceDelegate,
                ObjectWriterDelegate objectDelegate)
            {
                this.sourceDelegate = sourceDelegate;
                this.objectDelegate = objectDelegate;
            }

            public bool Produce(IShaderValueProductionContext context)
            {
                // The source delegate decides which object is read; a null result fails the is-T
                // test, so null never reaches the emitted code and Produce returns false.
                var value = sourceDelegate(context);

                if (!(value is T))
                    return false;

                // context.Writer becomes the second argument of the emitted method, which calls
                // the chosen setter on it.
                objectDelegate(value, context.Writer);

                return true;
            }
        }

        /// <summary>
        /// Signature of every emitted method: the component as object, then the writer whose
        /// overload receives the member value.
        /// </summary>
        public delegate void ObjectWriterDelegate(object input, ShaderConstantWriteContext writeContext);

        public static ObjectWriterDelegate ConstructObjectPropertyAccessor<T>(PropertyInfo propertyInfo, bool tryInvGamma)
        {
            // Get the type dynamically.
            propertyInfo = typeof(T).GetProperty(propertyInfo.Name);
            var writerType = typeof(ShaderConstantWriteContext);
            var typeToWrite = propertyInfo.PropertyType;
            var method = new DynamicMethod("Yield" + propertyInfo.Name, null, new[]
                {
                    typeof (object),
                    typeof (ShaderConstantWriteContext)
                },
                typeof(CodeGenBasedComponentPropertyAccessorFactory));
            // GetGetMethod with no arguments returns only a public getter, so a property whose
            // getter is missing or non-public yields null and takes the throwing branch below.
            var get = propertyInfo.GetGetMethod();
            MethodInfo write = null;
            // With tryInvGamma an exact-typed SetCurrentParameterInvGamma is preferred; if none
            // exists, the plain lookup still runs, so a float property without an InvGamma float
            // overload ends up on SetCurrentParameter(float) when that exists.
            if (tryInvGamma)
            {
                write = writerType.GetMethod("SetCurrentParameterInvGamma", new[] { typeToWrite });
            }
            if (write == null)
            {
                write = writerType.GetMethod("SetCurrentParameter", new[] { typeToWrite });
            }

            if (write == null)
            {
                // The object overload receives the value, boxed first when it is value-typed.
                write = writerType.GetMethod("SetCurrentParameter", new[] { typeof(object) });
            }

            var il = method.GetILGenerator();

            // When no getter or no writer overload is found, the delegate is still built, but its
            // body throws MissingMethodException each time it is invoked.
            if (get != null && write != null)
            {
                // Local 0 holds the component cast to T, local 1 the member value typed as
                // typeToWrite.
                il.DeclareLocal(typeof(T));
                il.DeclareLocal(typeToWrite);
                il.Emit(OpCodes.Ldarg_0);
                // Produce calls this delegate only after its is-T check on the value.
                il.Emit(OpCodes.Castclass, typeof(T));
                il.Emit(OpCodes.Stloc_0);
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Callvirt, get);
                il.Emit(OpCodes.Stloc_1);
                // Arguments are pushed in call order: the writer instance first, then the value.
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldloc_1);
                // The test reads the chosen overload's first parameter, so an exact overload such
                // as SetCurrentParameter(int) for an int property takes the value without a box.
                if (typeToWrite.IsValueType && write.GetParameters()[0].ParameterType == typeof(object))
                    il.Emit(OpCodes.Box, typeToWrite);
                il.Emit(OpCodes.Callvirt, write);
            }
            else
            {
                il.ThrowException(typeof(MissingMethodException));
            }
            
            // Both branches share this Ret; after a throw it is never reached but still closes the
            // IL body.
            il.Emit(OpCodes.Ret);

            // CreateDelegate completes the dynamic method, after which no more IL can be added to
            // it.
            return (ObjectWriterDelegate)method.CreateDelegate(typeof(ObjectWriterDelegate));
        }


        public static ObjectWriterDelegate ConstructObjectFieldAccessor<T>(FieldInfo fieldInfo)
        {
            // Get the type dynamically.
            fieldInfo = typeof(T).GetField(fieldInfo.Name);
            var writerType = typeof(ShaderConstantWriteContext);
            var typeToWrite = fieldInfo.FieldType;
            // Fields get no inverse-gamma variant; the lookup goes straight to the exact-typed
            // overload and then to the object one.
            var write = writerType.GetMethod("SetCurrentParameter", new[] { typeToWrite });
            if (write == null)
            {
                write = writerType.GetMethod("SetCurrentParameter", new[] { typeof(object) });
            }
            var method = new DynamicMethod("Yield" + fieldInfo.Name, null, new[]
                {
                    typeof (object),
                    typeof (ShaderConstantWriteContext)
                },
                typeof(CodeGenBasedComponentPropertyAccessorFactory));

            var il = method.GetILGenerator();

            // Same IL shape as the property accessor, with Ldfld in place of the getter call and
            // no MissingMethodException branch.
            il.DeclareLocal(typeof(T));
            il.DeclareLocal(typeToWrite);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Castclass, typeof(T));
            il.Emit(OpCodes.Stloc_0);
            il.Emit(OpCodes.Ldloc_0);
            // The field's value is passed straight on as typeToWrite. If only the object overload
            // matched, a value-typed field is boxed first.
            il.Emit(OpCodes.Ldfld, fieldInfo);
            il.Emit(OpCodes.Stloc_1);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldloc_1);
            if (typeToWrite.IsValueType && write.GetParameters()[0].ParameterType == typeof(object))
                il.Emit(OpCodes.Box, typeToWrite);
            il.Emit(OpCodes.Callvirt, write);
            il.Emit(OpCodes.Ret);

            return (ObjectWriterDelegate)method.CreateDelegate(typeof(ObjectWriterDelegate));
        }
    }
}
