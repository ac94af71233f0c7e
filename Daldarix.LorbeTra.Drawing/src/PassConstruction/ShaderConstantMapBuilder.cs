using System;
using System.Linq;
using System.Reflection;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// Fills the shader constant mapper: a shader constant is produced from the property of the
    /// same name on the tool kit, the sampling patterns, the drawable, its material, or the camera,
    /// lighting, state and target of the pass being drawn. Only properties of a type the constant
    /// writer takes are mapped.
    /// </summary>
    public class ShaderConstantMapBuilder : IShaderConstantMapBuilder
    {
        private static readonly MethodInfo RegisterPropertiesMethod =
            typeof(ShaderConstantMapBuilder).GetMethod(nameof(RegisterProperties), BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly IShaderConstantMapper shaderConstantMapper;
        private readonly IComponentPropertyAccessorFactory componentPropertyAccessorFactory;
        private readonly IToolKit toolKit;

        public ShaderConstantMapBuilder(IShaderConstantMapper shaderConstantMapper,
            IComponentPropertyAccessorFactory componentPropertyAccessorFactory, IToolKit toolKit)
        {
            this.shaderConstantMapper = shaderConstantMapper;
            this.componentPropertyAccessorFactory = componentPropertyAccessorFactory;
            this.toolKit = toolKit;
        }

        public void BuildConstantMaps()
        {
            toolKit.BuildShaderPropertyMaps();
            SamplingPatterns.BuildShaderPropertyMaps(shaderConstantMapper);

            RegisterProperties<IDrawable>(context => context.Drawable);
            RegisterProperties<IDrawingCamera>(context => context.DrawingPass.DrawingCamera);
            RegisterProperties<IDrawingLighting>(context => context.DrawingPass.DrawingLighting);
            RegisterProperties<IDrawingState>(context => context.DrawingPass.DrawingState);
            RegisterProperties<IDrawingTarget>(context => context.DrawingPass.DrawingTarget);

            // Every kind of material, in the graphics library and here, maps the properties it
            // declares; a property of a base class is produced for all materials derived from it.
            PropertySourceDelegate material = context => context.Drawable?.Material;
            var materialTypes = typeof(UserMaterial).Assembly.GetTypes().Concat(typeof(ShaderConstantMapBuilder).Assembly.GetTypes())
                .Where(type => typeof(UserMaterial).IsAssignableFrom(type));
            foreach (Type materialType in materialTypes)
            {
                RegisterPropertiesMethod.MakeGenericMethod(materialType).Invoke(this, new object[] { material });
            }
        }

        private void RegisterProperties<T>(PropertySourceDelegate source)
        {
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (property.GetGetMethod() == null || property.GetIndexParameters().Length > 0 ||
                    typeof(ShaderConstantWriteContext).GetMethod("SetCurrentParameter", new[] { property.PropertyType }) == null ||
                    property.PropertyType == typeof(object))
                {
                    continue;
                }

                shaderConstantMapper.RegisterConstant(property.Name,
                    componentPropertyAccessorFactory.BuildComponentAccessor<T>(property, source));
            }
        }
    }
}
