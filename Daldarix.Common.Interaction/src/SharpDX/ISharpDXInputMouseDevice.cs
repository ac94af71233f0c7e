namespace Daldarix.Common.Interaction.SharpDX
{
    /// <summary>
    /// A mouse
    /// </summary>
    public interface ISharpDXInputMouseDevice : ISharpDXInputDevice
    {
    }
}
