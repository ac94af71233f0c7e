/*
 * Holds the label for a camera: the text is read live from the camera's Name each time Label is
 * read, and the label is visible only while SegmentTime is above 0.5.
 */
using System.Runtime.CompilerServices;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel
{
    public class CameraLabelVm
    {
        #region Public Members

        public CameraLabelVm(ICameraDataModel cameraDataModel)
        {
            _cameraDataModel = cameraDataModel;
        }

        #endregion

        #region Properties

        public string Label => _cameraDataModel.Name;
        public double LabelTime { get; set; }
        public double SegmentTime { get; set; }
        /// <summary>
        /// The comparison is strict, so a SegmentTime of exactly 0.5 keeps the label hidden.
        /// </summary>
        public bool Visibility => SegmentTime > 0.5;

        #endregion

        #region Member Data

        private readonly ICameraDataModel _cameraDataModel;

        #endregion
    }
}
