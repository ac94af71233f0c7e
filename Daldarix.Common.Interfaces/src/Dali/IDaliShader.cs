namespace Daldarix.Common.Interfaces.Dali
{
    /// <summary>
    /// Handle to a shader of an <see cref="IDaliScene"/>.
    /// </summary>
    public interface IDaliShader
    {
    }
}
