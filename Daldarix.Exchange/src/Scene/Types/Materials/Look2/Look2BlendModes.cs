namespace Daldarix.Exchange.Scene.Types.Materials.Look2
{
    /// <summary>
    /// Blend factors of a Look2 material's blend attributes, used for both the source and the
    /// destination side.
    /// </summary>
    public enum Look2BlendModes
    {
        Zero,
        Src_Alpha
    }
}
