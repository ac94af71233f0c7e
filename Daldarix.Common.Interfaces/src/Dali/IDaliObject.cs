namespace Daldarix.Common.Interfaces.Dali
{
    /// <summary>
    /// Handle to a object of an <see cref="IDaliScene"/>.
    /// </summary>
    public interface IDaliObject
    {
    }
}
