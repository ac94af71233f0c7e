/*
 * Mutable holder for post-processing settings: the processing type, gamma, brightness, camera
 * post-processing data and focal length, with no logic.
 */
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
	public class PostProcessingData
	{
		public PostProcessingType PostType { get; set; }
		public float Gamma { get; set; }
		public float Brightness { get; set; }		
		public CameraPostprocessingData CameraPostData { get; set; }
		public float CameraFocalLength { get; set; }
	}
}
