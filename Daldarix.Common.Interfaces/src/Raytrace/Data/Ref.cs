namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    /// <summary>
    /// With deferred data, some scene objects might be in a downstream document
    /// whose location we don't know. The reference points to an ID of a data
    /// object. When that object's token is resolved somewhere else, we can replace
    /// objects that contain this token with data from the downstream file, and
    /// separate them so we can use them in the renderer.
    /// </summary>
    public class Ref
    {
        #region Public Properties

        /// <summary>
        /// String with link to downstream object (data object ID)
        /// </summary>
        public string Reference { get; set; }

        #endregion

        /// <summary>
        /// Stringize
        /// </summary>
        public override string ToString()
        {
            // Prefixing with "> " marks the value as a reference when displayed.
            return $"> {Reference}";
        }
    }
}
