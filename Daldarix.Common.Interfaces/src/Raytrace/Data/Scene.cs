namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// Data bundle for a Hyperion scene (with refs).
    /// </summary>
    public class Scene
    {
        #region Public Properties

        /// <summary>
        /// These hold references by ID, not the objects themselves.
        /// </summary>
        public string Options { get; set; }
        public string RootGroup { get; set; }
        public string CameraInstance { get; set; }

        #endregion
    }
}
