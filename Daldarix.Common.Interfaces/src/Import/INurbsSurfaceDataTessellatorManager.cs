namespace Daldarix.Common.Interfaces.Import
{
    using global::System.Collections.Generic;
    using Daldarix.Exchange.Tessellation.Interfaces;
    using Daldarix.Exchange.Scene.Types;
    using Daldarix.Exchange.Scene;
    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.Interfaces.Progress;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface INurbsSurfaceDataTessellatorManager
    {
        /// <summary>
        /// Checks to see if we have an exchange installed
        /// </summary>
        bool HasRegisteredTessellators { get; }

        /// <summary>
        /// Registers an INurbsSurfaceDataTessellator instance for use with surface tessellation
        /// during scene importation.
        /// </summary>
        /// <param name="tessellator"></param>
        void RegisterTessellator(INurbsSurfaceDataTessellator tessellator);

        /// <summary>
        /// Performs the tessellation with a given INurbsSurfaceDataTessellator instance
        /// defined in the Options Settings
        /// </summary>
        /// <param name="nodeIdToSurfaceDictionary"></param>
        /// <param name="tessellationSettings"></param>
        /// <param name="partName"></param>
        /// <param name="progressState"></param>
        /// <returns></returns>
        MeshData Tessellate(
            IDictionary<SceneNodeId, IList<NurbsSurfaceData>> nodeIdToSurfaceDictionary,
            IMeshRefinementData tessellationSettings,
            string partName,
            IProgressState progressState);
    }
}
