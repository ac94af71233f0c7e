/// <summary>
/// Contract for setting a sampler's U and V wrap settings as integers.
/// </summary>
public interface ISampler
{
    void SetWrapUV(int u, int v);
}
