/*
 * Maps float time points to data models and answers lookups for any time. A query is clamped into
 * the range of stored keys before the dictionary lookup. Resolving a time between keys is left to
 * the dictionary's FloatComparer and FlooringValueSelector.
 */
using System;
 using System.Collections.Generic;
 using System.Reflection;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels
{
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class SequenceAnimationData<TDataModel> : ISequenceAnimationData<TDataModel> where TDataModel : IBaseDataModel
    {
        #region Private fields

        private readonly ComparableKeyDictionary<float, TDataModel> dictionary = new ComparableKeyDictionary<float, TDataModel>(new FloatComparer(), new FlooringValueSelector<float>());

        #endregion

        #region Public methods

        /// <summary>
        /// Counts distinct keys; adding at an existing time does not increase it.
        /// </summary>
        public int TimePointCount
        {
            get { return dictionary.Keys.Count; }
        }

        /// <summary>
        /// Returns a sorted copy of the keys, so changes to the returned list do not reach the
        /// dictionary.
        /// </summary>
        public IEnumerable<float> GetTimePoints()
        {
            var times = new List<float>(dictionary.Keys);
            times.Sort();
            return times;
        }

        public TDataModel GetDataModelAtTime(float time)
        {
            // Times before the first key or after the last key are clamped to those keys. For
            // example, with keys 0 and 10, a query at -3 uses 0 and a query at 12 uses 10.
            var floorTime = MathHelpers.Clamp(time, dictionary.MinKeyValue, dictionary.MaxKeyValue);
            return dictionary[floorTime];
        }

        public void AddTimePoint(float time, TDataModel dataModel)
        {
            // Assigning through the indexer replaces any data model already stored at the same
            // time.
            dictionary[time] = dataModel;
        }

        #endregion
    }
}
