namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using System;
    using Base;
    using Common.DataModel.DataModels;
    using PassConstruction;
    using System.Collections.Generic;
    using ComputeExecutors;

    /// <summary>
    /// The drawing strategy, which represents an approach to building the Drawing Lists (this strategy's goal,) and applies
    /// some notion of render state in order to make it easier to execute the specific needs of this strategy.
    /// </summary>
    public interface IDrawingStrategy
    {
        /// <summary>
        /// This method returns the number of passes that the draw list needs to support... usually 1, but a positive number if a certain type of anti aliasing is occuring.
        /// </summary>
        /// <returns>The number of world drawing passes.</returns>
        int GetWorldPassCount();

        /// <summary>
        /// This method is executed on the strategy prior to any build passes being ran on the current strategy.
        /// </summary>
        /// <param name="pass">The source pass to build the world (or interface) pass data against</param>
        /// <param name="worldPassIndex">The index of the world pass being run</param>
        void BuildWorldPassData(IDrawingPass pass, int worldPassIndex);

        /// <summary>
        /// This method is executed on the strategy prior to any build passes being ran on the current strategy.
        /// </summary>
        /// <returns>Whether or not any rendering is desired in the selection pass.</returns>
        bool IsSelectionPassRequired();

        /// <summary>
        /// This method builds selection pass data.
        /// </summary>
        /// <param name="pass">The source pass to build the world (or interface) pass data against</param>
        void BuildSelectionPassData(IDrawingPass pass);

        /// <summary>
        /// This method exports the general post processing data needed for this strategy, given the baked state of the current scene/draw list.
        /// </summary>
        /// <returns>The exact sequence of passes to run as part of post processing.</returns>
        PostProcessingData GetPostProcessingData();

        /// <summary>
        /// This method creates the drawing list data for the Environment pass.
        /// </summary>
        /// <param name="pass">The source pass on which to create the environment data.</param>
        /// <param name="environmentID">The environment to render</param>
        void BuildEnvironmentPassData(IDrawingPass pass, Guid environmentID);

        /// <summary>
        /// This method creates the drawing list data for the Environment pass to compose the 'local light' component into the environment compute results.
        /// </summary>
        /// <param name="pass">The source pass on which to create the environment data.</param>
        /// <param name="environmentID">The environment to render</param>
        void BuildLocalLightingEnvironmentPassData(IDrawingPass pass, Guid environmentID);

        /// <summary>
        /// This method creates the drawing list data for the given shadowmap series
        /// </summary>
        /// <param name="pass">The source pass on which to create the light data.</param>
        /// <param name="lightID">The light to render the shadow map for.</param>
        void BuildShadowPassData(IDrawingPass pass, Guid lightID);

        /// <summary>
        /// This method create the drawing list data for a given planar reflection pass.
        /// </summary>
        /// <param name="pass">The source pass on which to create the light data.</param>
        /// <param name="planarReflectorID">The cache ID.</param>
        void BuildPlanarReflectionPassData(IDrawingPass pass, Guid planarReflectorID);

        /// <summary>
        /// This method builds a definitive and potentially complete collection of blockers for a given part to support visibility baking
        /// </summary>
        /// <param name="pass">The source pass on which to create the light data.</param>
        /// <param name="bakingPartID">The part that is being baked</param>
        /// <returns>The list of blocker meshes to use</returns>
        List<BlockerMesh> BuildVisibilityBakingData(IDrawingPass pass, Guid bakingPartID);

        /// <summary>
        /// This method creates the drawing list data for a picking pass.
        /// </summary>
        /// <param name="pass">The source pass on which to create the picking data.</param>
        void BuildPickingPassData(IDrawingPass pass);

        /// <summary>
        /// This method creates the drawing list data for a face picking pass
        /// </summary>
        /// <param name="pass">The source pass on which to create the face picking data.</param>
        void BuildFacePickingPassData(IDrawingPass pass, IPartInstanceDataModel part);

        /// <summary>
        /// This method creates the drawing list data for a manipulator pass
        /// </summary>
        /// <param name="pass">The source pass on which to create the manipulator picking data.</param>
        void BuildManipulatorPassData(IDrawingPass pass);

        /// <summary>
        /// This method creates drawing list data for the Background environment pass
        /// </summary>
        /// <param name="drawingPass">The source pass, which the compositing pass is based</param>
        /// <param name="guid">The guid of the environment to render the thing with</param>
        void BuildEnvironmentShadowPassData(IDrawingPass drawingPass, Guid guid);

        /// <summary>
        /// This property defines or gets the different type of frame that our strategy will respond to in the swap phase
        /// </summary>
        QueueFrameType FrameType
        { get; set;}

    }
}
