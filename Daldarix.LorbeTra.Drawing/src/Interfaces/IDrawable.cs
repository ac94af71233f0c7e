namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using Common.Base.GeometryMath;
    using Common.Base.Types;
    using Common.Base;
    using Common.Graphics.Interfaces.Draw;
    using Common.Graphics.Material;
    using Common.Interfaces.Asset;
    using Common.Interfaces.Draw;
    using Drawing.Low;
    using GeometryExecutors;
    using Pass;
    using Shader.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// This interface defines the contents and methods of a drawable object.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IDrawable : ICloneable
    {
        /// <summary>
        /// Get a read only property containing the transformed bounding box based upon the world matrix
        /// </summary>
        OrientedBox TransformedBoundingBox
        { get; }

        /// <summary>
        /// This property defines or gets the material that the drawable will have when drawn.
        /// </summary>
        UserMaterial Material
        { get; set; }

        /// <summary>
        /// This property defines or gets the underlying mesh that will be drawn.
        /// </summary>
        IMeshWrapper MeshWrapper
        { get; set; }

        /// <summary>
        /// This property gets or sets the polymorphic DirectX mesh representation
        /// </summary>
        DirectXMeshWrapper DirectXMeshWrapper
        { get; set; }

        /// <summary>
        /// This property returns the normal matrix that should be used on an underlying mesh
        /// </summary>
        Matrix34 NormalMatrix
        { get; }

        /// <summary>
        /// This property defines or gets the local transform that given a part dictates its overall 
        /// transform in the drawn scene.
        /// </summary>
        Matrix34 PartLocalMatrix
        { get; set; }

        /// <summary>
        /// This property defines or gets the worldmatrix that gets set during the SubListPrep phase based upon the values of the PartLocalMatrix, the
        /// read only InstanceTransfrom property, and global application values.
        /// </summary>
        Matrix34 WorldMatrix
        { get; set; }

        /// <summary>
        /// A special value used for integer position picking
        /// </summary>
        int PickIndex
        { get; set; }

        /// <summary>
        /// A special value used for id mapped color position picking
        /// </summary>
        Color4 PickColor
        { get;}

        /// <summary>
        /// This property defines the node in the drawable list that a given drawable pulls from to be drawn.
        /// </summary>
        IPickable Pickable
        { get; set; }

        /// <summary>
        /// This property defines or gets the draw state of a given drawable.
        /// </summary>
        DrawState DrawState
        { get; set;}

        /// <summary>
        /// This property defines or gets whether or not the local lighting settings for a drawable should be obeyed or not.  This is dependent on
        /// whether or not a draw state can obey it or not... does the draw state support using local lighting.
        /// </summary>
        bool UseLocalLighting
        { get; set; }

        /// <summary>
        /// This property defines or gets the guid of the local lighting data to be used.
        /// </summary>
        Guid LocalLightingGuid
        { get; set; }

        /// <summary>
        /// This property defines or gets the Guid of the Part Node that the drawable is associated with if any.
        /// </summary>
        Guid PartNodeGuid
        { get; set; }

        /// <summary>
        /// This property defines or gets the environment maps relevant to a particular drawable.
        /// </summary>
        IEnvironmentMapSet EnvironmentMaps
        { get; set; }

        /// <summary>
        /// This setting is the generic planar reflector data for this drawable.
        /// </summary>
        ITextureUsage PlanarReflectionMap
        { get; set; }

        /// <summary>
        /// This property defines the baking data from a previous pass
        /// </summary>
        DrawableBakeData BakeData
        { get; set; }

        /// <summary>
        /// This property defines or gets the texture usage associated with a given drawable.
        /// </summary>
        TextureUsageSet TextureUsageSet
        { get; set; }

        /// <summary>
        /// This property defines or gets the prepared shader sequence to use for drawing a given drawable.
        /// </summary>
        IGeneratedShaderSequence GeneratedShaderSequence
        { get; set; }

        /// <summary>
        /// This property defines or gets the ability to override texture coordinate mapping on a particular drawable
        /// </summary>
        TextureCoordinateMapping TextureCoordinateMappingOverride
        { get; set; }

        /// <summary>
        /// This property defines or gets the instancing setting for this particular drawable.
        /// </summary>
        DrawableInstancing Instancing
        { get; set; }

        /// <summary>
        /// This property defines or gets whether or not this drawable is drawn as a symmetry.
        /// </summary>
        bool IsSymmetriedPart
        { get; set; }

        /// <summary>
        /// This property defines or gets the geometry executor for this drawable.
        /// </summary>
        IGeometryExecutor GeometryExecutor
        { get; set; }

        /// <summary>
        /// This method gets the tcMapping source channel for a given tci.
        /// </summary>
        /// <param name="textureCoordinateType">The particular tci.</param>
        /// <returns>The source mapping type.</returns>
        int GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel textureCoordinateType);

        /// <summary>
        /// This method gets the proper generation type for a particular mapping channel.
        /// </summary>
        /// <param name="channel">The mapping channel to check.</param>
        /// <returns>The proper mapping enum for that channel... geiven overrides, material, etc.</returns>
        TextureCoordinateGenerationEnum GetTextureCoordinateChannelGenerationType(int channel);

        /// <summary>
        /// This method returns the combined mapping.
        /// </summary>
        /// <param name="channel">The channel desired.</param>
        /// <returns>The assembled mapping.</returns>
        TextureCoordinateMapping GetTextureCoordinateMapping(int channel);

        /// <summary>
        /// This method returns whether or not tangents can be generated for a particular drawable
        /// </summary>
        /// <returns>True if this is a supported operation.  False otherwise.</returns>
        bool CanGenerateTangents();

        /// <summary>
        /// This method returns the proper position to inject the generated 'atlas' tc in the assembled tc structure.
        /// </summary>
        /// <returns>The proper shader index for the built texture atlas tc</returns>
        int GetAtlasTCCoordinateIndex();
    }

    /// <summary>
    /// This interface defines the sorting method used on the sublist entries in the drawing list.
    /// </summary>
    public interface IDrawableSortType
    {
        /// <summary>
        /// This method executes the sorting function on the given list of entries in the indicated pass.
        /// </summary>
        /// <param name="pass">The pass type</param>
        /// <param name="drawableList">The drawables on which the sorting function should be executed.</param>
        void DoSorting(IDrawingPass pass, List<IDrawableSubListEntry> drawableList);
    }

    /// <summary>
    /// This interface defines an entire immediate sub list in the drawing manager list.
    /// </summary>
    public interface IDrawableSubList : ICloneable
    {
        /// <summary>
        /// This method returns access to the read/write list of entries
        /// </summary>
        List<IDrawableSubListEntry> DrawableList
        { get; }

        /// <summary>
        /// This property returns the total number of drawables contained in the list.
        /// </summary>
        int DrawableCount
        { get; }

        /// <summary>
        /// This property returns the sub list category to which a given sub list is assigned.
        /// </summary>
        DrawableSubListCategory SubListCategory
        { get; }

        /// <summary>
        /// This method copies the drawable list from another list into this one.
        /// </summary>
        /// <param name="otherList">The other list to copy the content from.</param>
        void CopyDrawblesFrom(IDrawableSubList otherList);
    }

    /// <summary>
    /// This interface defines an entry in the sub list of drawables, which contains an entry for each pickable item in the list,
    /// plus the generic drawables that are generated from that pickable.
    /// </summary>
    public interface IDrawableSubListEntry : ICloneable
    {
        /// <summary>
        /// This method returns access to the list of drawables.
        /// </summary>
        List<IDrawable> Drawables
        { get; }

        /// <summary>
        /// This method returns the total number of drawables contained in the list.
        /// </summary>
        int DrawableCount
        { get; }

        /// <summary>
        /// This method returns, if possible, the overall entry bounding box, based upon all drawables, or returns false/null if it couldn't be
        /// calculated.
        /// </summary>
        /// <param name="box">The overall bounding box</param>
        /// <returns>True if possible to generate the overall bounding box based upont the drawables, false otherwise.</returns>
        bool GetOverallBoundingBox(out OrientedBox box);

        /// <summary>
        /// Justa  Helper method to determine if the part has a valid guid.
        /// </summary>
        bool HasValidPartGuid();
    }
}
