using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Manipulate
{
    /// <summary>
    /// Provides methods or focusing the camera on picked objects and
    /// positioning the camera to view various data model objects.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICameraFocusManager
    {
        /// <summary>
        /// Focuses the camera on the object that was picked.  In a viewport displaying
        /// model hierarchies, it will focus on the picked part.
        /// </summary>
        bool FocusOnPickedObject(IViewport viewport, Point selectionPoint, IProgressState progressState);

        /// <summary>
        /// Check this before DoFocusAndZoomOn. Both focus methods return false when nothing can be
        /// framed.
        /// </summary>
        bool CanFocusAndZoomCamera { get; }

        bool DoFocusAndZoomOn(IBaseDataModel dataModel);
        /// <summary>
        /// Frames all the given models together.
        /// </summary>
        bool DoFocusAndZoomOn(IEnumerable<IBaseDataModel> dataModels);
    }
}
