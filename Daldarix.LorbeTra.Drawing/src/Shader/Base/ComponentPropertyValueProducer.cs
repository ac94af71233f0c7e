/*
 * Reads a named public property or field from an object that a delegate supplies, and hands the
 * value to the context's shader constant writer. The constructor resolves both members once on the
 * given type. Produce fetches the instance on each call, checks it, and tries the property before
 * the field.
 */
using System;
using System.Reflection;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
	public class ComponentPropertyValueProducer : IValueProducer
	{
		private readonly Type sourceType;

		private readonly PropertyInfo propertyInfo;

		private readonly FieldInfo fieldInfo;

		private readonly PropertySourceDelegate sourceDelegate;

		private string propertyname = "";

		public ComponentPropertyValueProducer(Type type, string propertyname, PropertySourceDelegate sourceDelegate)
		{
			this.sourceDelegate = sourceDelegate;
			this.propertyname = propertyname;
			sourceType = type;
			propertyInfo = sourceType.GetProperty(propertyname);
			fieldInfo = sourceType.GetField(propertyname);
		}

		public bool Produce(IShaderValueProductionContext context)
		{
			object sourceInstance = sourceDelegate(context);
			if (sourceInstance == null)
			{
				return false;
			}
			// Only an exact type match passes, so an instance of a subclass of sourceType is
			// rejected.
			if (sourceInstance.GetType() != sourceType)
			{
				return false;
			}
		    if (propertyInfo != null)
		    {
		        object val = propertyInfo.GetValue(sourceInstance, null);
		        if (val != null)
		        {
		            context.Writer.SetCurrentParameter(val);
		            return true;
		        }
		    }
		    // Reached when there is no such property or it returned null; the result is false if
		    // the field is also missing or null.
		    if (fieldInfo != null)
		    {
		        object val2 = fieldInfo.GetValue(sourceInstance);
		        if (val2 != null)
		        {
		            context.Writer.SetCurrentParameter(val2);
		            return true;
		        }
		    }
		    return false;
		}
	}
}
