/*
 * Lists what a dropped image can become: a backplate, one of four texture slots, or an error when
 * no material is assigned.
 */
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.DragDrop
{
    [Obfuscation(Exclude = true)]
    public enum ImageDropMode
    {
        Backplate,

        ColorTexture,

        SpecularTexture,

        BumpTexture,

        TransparencyTexture,

        ErrorNoMaterialAssigned,
    }
}
