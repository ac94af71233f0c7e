/*
 * Groups model instances with patterns, decals, cut planes and animation sets into one set. Each
 * collection is exposed through a read-only observable view, and most have add and clear methods.
 * DataReferences yields the owned items, LinkReferences yields the animation sets, and Clone gives
 * the copy its own lists. Equality and hashing depend on the Guid alone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class ModelSetDataModel : BaseDataModel, IModelSetDataModel
    {
        #region Models

        /// <summary>
        /// Models can only be added or cleared here; there is no method to remove a single model.
        /// </summary>
        private ObservableList<IModelInstanceDataModel> models = new ObservableList<IModelInstanceDataModel>();

        public IObservableEnumerable<IModelInstanceDataModel> Models
        {
            get { return models; }
        }

        #endregion

        #region Patterns

        /// <summary>
        /// No add or clear method exists for patterns here, so this view is read-only.
        /// </summary>
        private ObservableList<IPatternInstanceDm> _patterns = new ObservableList<IPatternInstanceDm>();

        public IObservableEnumerable<IPatternInstanceDm> Patterns
        {
            get { return _patterns; }
        }

        public void AddModel(IModelInstanceDataModel model)
        {
            models.Add(model);
        }

        public void ClearModels()
        {
            models.Clear();
        }

        #endregion

        #region Decals

        private ObservableList<IDecalDataModel> decals = new ObservableList<IDecalDataModel>();

        public IObservableEnumerable<IDecalDataModel> Decals
        {
            get { return decals; }
        }

        public void AddDecal(IDecalDataModel decal)
        {
            decals.Add(decal);
        }

        public void ClearDecals()
        {
            decals.Clear();
        }

        #endregion

        #region Cut Planes

        private ObservableList<ICutPlaneDataModel> cutPlanes = new ObservableList<ICutPlaneDataModel>();

        public IObservableEnumerable<ICutPlaneDataModel> CutPlanes
        {
            get { return cutPlanes; }
        }

        public void AddCutPlane(ICutPlaneDataModel cutPlane)
        {
            cutPlanes.Add(cutPlane);
        }

        public void ClearCutPlanes()
        {
            cutPlanes.Clear();
        }

        #endregion

        #region Animation Sets

        private ObservableList<IAnimationSetDataModel> _animationSets = new ObservableList<IAnimationSetDataModel>();

        public IObservableEnumerable<IAnimationSetDataModel> AnimationSets
        {
            get { return _animationSets; }
        }

        /// <summary>
        /// Not checked against AnimationSets; holds Guid.Empty until it is assigned.
        /// </summary>
        public Guid CurrentAnimationSetGuid { get; set; }

        #endregion

        #region Referenceable

        /// <summary>
        /// Yields models, then patterns, then decals, then cut planes.
        /// </summary>
        public override IEnumerable<IBaseDataModel> DataReferences
        {
            get
            {
                foreach (var model in Models)
                {
                    yield return model;
                }

                foreach (var movableMaterial in Patterns)
                {
                    yield return movableMaterial;
                }

                foreach (var decal in Decals)
                {
                    yield return decal;
                }

                foreach (var rings in CutPlanes)
                {
                    yield return rings;
                }
            }
        }

        public override IEnumerable<IBaseDataModel> LinkReferences
        {
            // Returns the list itself as the enumerable, so callers always see its current
            // contents.
            get { return AnimationSets; }
        }

        #endregion

        #region Clone

        /// <summary>
        /// Each collection is replaced with a cloned list, so adding to or clearing the clone
        /// leaves the original unchanged.
        /// </summary>
        public override object Clone(bool replaceGuid)
        {
            ModelSetDataModel clone = (ModelSetDataModel)base.Clone(replaceGuid);

            clone.models = (ObservableList<IModelInstanceDataModel>)models.Clone();
            clone._patterns = (ObservableList<IPatternInstanceDm>)_patterns.Clone();
            clone.decals = (ObservableList<IDecalDataModel>)decals.Clone();
            clone.cutPlanes = (ObservableList<ICutPlaneDataModel>)cutPlanes.Clone();
            clone._animationSets = (ObservableList<IAnimationSetDataModel>)_animationSets.Clone();

            return clone;
        }
        #endregion 
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so an instance of a subclass never compares equal.
            if (obj.GetType() != typeof(ModelSetDataModel))
            {
                return false;
            }

            return Equals((ModelSetDataModel)obj);
        }

        public bool Equals(ModelSetDataModel other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Identity depends on the Guid only: two sets with the same Guid but different
            // contents compare equal.
            return object.Equals(other.Guid, Guid);
        }

        public override int GetHashCode()
        {
            // Hashes the same Guid that Equals compares, so equal sets produce equal hash codes.
            return Guid.GetHashCode();
        }

        public bool Locked { get; set; }
    }
}
