namespace Daldarix.LorbeTra.Drawing.Shader.Base {
    using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

    /// <summary>
    /// Delegate method that supplies a property value from the given production context.
    /// </summary>
    public delegate object PropertySourceDelegate(IShaderValueProductionContext productionContext);
}
