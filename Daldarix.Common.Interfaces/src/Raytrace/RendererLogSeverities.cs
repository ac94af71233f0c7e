using System.Reflection;

namespace Daldarix.Common.Interfaces.Raytrace
{
    /// <summary>
    /// Values match the renderer's numeric severity codes; a lower value is more severe.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum RendererLogSeverities : uint
    {
        /// <summary>
        /// Fatal error
        /// </summary>
        Fatal = 0,

        /// <summary>
        /// Error message
        /// </summary>
        Error = 1,

        /// <summary>
        /// Warning message
        /// </summary>
        Warning = 2, 
		
		/// <summary>
		/// Info message
		/// </summary>
        Info = 3,

		/// <summary>
		/// Verbose messaging
		/// </summary>
        Verbose = 4,
	};
}
