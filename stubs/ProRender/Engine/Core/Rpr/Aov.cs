// Stand-in for the ProRender engine's render outputs (LANLETRA.ProRender.Engine.Core.Rpr.Aov).
namespace LANLETRA.ProRender.Engine.Core.Rpr
{
    public enum Aov
    {
        Color,
        Transparency,
        ShadowCatcher
    }
}
