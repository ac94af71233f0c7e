using ImportResource = Daldarix.LocalizationResources.ImportResources.ImportResource;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.SolidWorksUtils
{
    public class CameraProps
    {
        public Daldarix.Exchange.Common.Types.Float3 ViewVector { get; set; }
        public Daldarix.Exchange.Common.Types.Float3 UpVector { get; set; }
        public Daldarix.Exchange.Common.Types.Float3 BoxCenter { get; set; }
        public float DiagonalLength { get; set; }
        public string Name { get; set; } = ImportResource.DLI_SOLIDWORKS_Viewport;
        public Daldarix.Exchange.Common.Types.Float2 AspectRatio { get; set; }
        public bool ActivateAfterImport { get; set; }
        public float Scaling { get; set; } = 1.0f;
    }

    public static class CameraUtils
    {
        public static CameraData CreateCamera(CameraProps props)
        {
            // ViewVector is used as given, so its length scales the eye distance too; a unit
            // vector puts the eye exactly zoomScale from the box center.
            Float3 einVec = props.ViewVector;

            const float baseScale = 3.5f;
            // With DiagonalLength 2, the eye sits 3.5 * 2 = 7 units from the box center along the
            // view vector.
            float zoomScale = baseScale * props.DiagonalLength;
            Float3 eye = (props.BoxCenter) + (einVec * zoomScale);

            // Scaling applies to both the eye point and the center of interest, so the view
            // direction is the same for any Scaling.
            CameraData result = new CameraData()
            {
                Name = props.Name,
                EyePoint = eye * props.Scaling,
                CenterOfInterestPoint = props.BoxCenter * props.Scaling,
                UpVector = props.UpVector,
                SetAspectFromBackplateImage = true,
                AllowUnderGround = true, // we don't want floor to block view, it's actually a floating floor
                AspectRatio = props.AspectRatio, // this is an asset property, not a setting
                VerticalFieldOfView = new BakedAnimatableFloat() { DefaultValue = 0.3215369f },
                ActivateAfterImport = props.ActivateAfterImport
            };

            return result;
        }
    }
}
