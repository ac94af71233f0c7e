/*
 * Plain container of environment display options such as background type, brightness, gamma,
 * rotation, ground size, shadow and reflection values. It has no defaults beyond the type
 * defaults, no validation, and raises no change notifications.
 */
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.DataModels
{
    public class SimpleEnvironmentSettings
    {
        public bool IsVisible { get; set; }
        public BackgroundType BackgroundType { get; set; }
        public bool FlipHorizontal { get; set; }
        public bool FlattenGround { get; set; }
        public float Brightness { get; set; }
        public float Gamma { get; set; }
        public double Rotation { get; set; }
        public float Height { get; set; }
        public float Radius { get; set; }
        public float ShadowIntensity { get; set; }
        public bool EnableReflection { get; set; }
        public float Reflectivity { get; set; }
        public float GroundReflectionRoughness { get; set; }
    }
}
