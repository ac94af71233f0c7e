/*
 * A keyframe that carries everything an animation keyframe does and also names a camera. That
 * camera is reported among its link references, and cloning is inherited from the keyframe base.
 */
using Daldarix.Common.Base.Types;
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Project.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class CameraSwitchKeyframeDm : AnimationKeyframeDataModel, ICameraSwitchKeyframeDm
    {
        private ICameraDataModel _camera;
        public ICameraDataModel Camera
        {
            get { return _camera; }
            set
            {
                _camera = value;
                RaiseThisPropertyChanged("Camera");
            }
        }

        /// <summary>
        /// Yields the base links first, then the camera only when one is set, so an unset camera
        /// adds no null entry.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                foreach (var baseDataModel in base.LinkReferences)
                {
                    yield return baseDataModel;
                }

                if (this.Camera != null)
                {
                    yield return this.Camera;
                }
            }
        }
    }
}
