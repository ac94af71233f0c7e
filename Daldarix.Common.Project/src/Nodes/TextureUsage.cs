/*
 * Lists what a texture is used for; Color is pinned to 0, so each later member's value depends on
 * its position.
 */
using Daldarix.Common.Project.Base;
using Daldarix.Common.Project.Project;
using Asset = Daldarix.Common.Asset;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.Project.Nodes
{
    public enum TextureUsage
    {
        Color = 0,
        Bump,
        Metallic,
        SpecularSheenPower,
    }
}
