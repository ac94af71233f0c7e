namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Maps the cutting planes of a view into the scene.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICuttingPlanesMapper : INodeMapper
    {
        /// <summary>
        /// Declares the cutting planes of the current model set into the options, and follows the currents.
        /// </summary>
        void MapCurrentModelSet(string optionsName, IAnimationCurrents projectCurrents, ITransactionApi trans);
    }
}
