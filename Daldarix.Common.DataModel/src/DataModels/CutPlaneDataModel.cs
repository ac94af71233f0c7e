/*
 * Describes a positionable cut plane with an optional cap and a list of attached animations. The
 * constructor makes the plane movable and rotatable but not scalable, and starts the cap switched
 * off and mid grey. Cap changes raise property notifications through the base class.
 * LinkReferences adds every non-null animation to the parent link from PositionableDataModel.
 * Clone gives the copy an animation list of its own.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(@Exclude = true)]
    public class CutPlaneDataModel : PositionableDataModel, ICutPlaneDataModel
    {
        #region Constructors

        public CutPlaneDataModel()
        {
            // Sets flags inherited from PositionableDataModel, whose fields all start false, so
            // only IsScalable stays false.
            IsMovable = true;
            IsRotatable = true;
            IsScalable = false;
            capEnabled = false;
            // Each channel at 0.5 gives an even mid grey as the cap color until CapColor is set.
            capColor = new Color3F(0.5f, 0.5f, 0.5f);
        }

        #endregion Constructors

        #region Fields

        private bool capEnabled;
        private Color3F capColor;

        #endregion Fields

        #region Properties

        public bool CapEnabled
        {
            get { return capEnabled; }
            set
            {
                capEnabled = value;
                RaiseThisPropertyChanged("CapEnabled");
            }
        }

        public Color3F CapColor
        {
            get { return capColor; }
            set
            {
                capColor = value;
                RaiseThisPropertyChanged("CapColor");
            }
        }

        #endregion Properties

        #region ICutPlaneDataModel Implementation

        private ObservableList<IAnimationDataModel> animations = new ObservableList<IAnimationDataModel>();

        public IObservableEnumerable<IAnimationDataModel> Animations
        {
            get
            {
                return animations;
            }
        }

        public void AddAnimation(IAnimationDataModel animation)
        {
            animations.Add(animation);
        }

        public void RemoveAnimation(IAnimationDataModel animation)
        {
            animations.Remove(animation);
        }

        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            get
            {
                // The parent from the base getter comes first, then the animations; null entries
                // in the list are skipped rather than yielded.
                foreach (IBaseDataModel bdm in base.LinkReferences)
                {
                    yield return bdm;
                }

                foreach (IAnimationDataModel animationDataModel in Animations)
                {
                    if (animationDataModel != null)
                        yield return animationDataModel;
                }
            }
        }

        #endregion ICutPlaneDataModel Implementation

        #region Cloneable Implementation

        public override object Clone(bool replaceGuid)
        {
            CutPlaneDataModel cpyDataModel = (CutPlaneDataModel)base.Clone(replaceGuid);
            if (animations != null)
            {
                // Assigns the copy the result of cloning this list, replacing whatever animation
                // list base.Clone left on it.
                cpyDataModel.animations = (ObservableList<IAnimationDataModel>)this.animations.Clone();
            }
            else
            {
                // A null source list still gives the copy an empty list, so Animations on a clone
                // is never null.
                cpyDataModel.animations = new ObservableList<IAnimationDataModel>();
            }
            return cpyDataModel;
        }

        #endregion Cloneable Implementation
    }
}
