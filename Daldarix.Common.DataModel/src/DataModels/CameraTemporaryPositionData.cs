/*
 * Plain holder for a camera's azimuth, incline and twist values.
 */
namespace Daldarix.Common.DataModel.DataModels {
    public class CameraTemporaryPositionData {
        public float Azimuth { get; set; }
        public float Incline { get; set; }
        public float Twist { get; set; }
    }
}
