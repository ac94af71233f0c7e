using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Base
{
    /// <summary>
    /// Colors used in pick target (the colors equate to entity type) <para />
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum PickTarget { None = 0, DrawingData = 1, ModelInstance = 2, Material = 5, PartInstance = 9, AnimationPathControlPoint = 11, PartGroup = 12, PartFace = 13,
        // The names the project drawing components give these targets, and the targets they
        // test for besides.
        Model = ModelInstance, InventoryMaterial = Material, Part = 14, Instance, ParentPart, InventoryPart, InventoryModel, AdvancedShadows, AmbientOcclusion, Decals,
        // The targets the viewport picking of the manipulation converts selecting modes to.
        Edge, Mesh, Window, Parameters }
}
