/*
 * Carries the details of a cross-referrer move as read-only values: each property has a private
 * setter and is assigned once in the constructor, and the change type is passed through to the
 * base, defaulting to NotApplicable.
 */
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Notice that a referent was moved from one referrer's PropertyName to another's, so both the
    /// source and the destination are carried.
    /// </summary>
    public class ReferenceMovedAcrossEventArgs : BaseChangeEventArgs
    {
        public IBaseDataModel DestinationReferrer { get; private set; }
        public IBaseDataModel SourceReferrer { get; private set; }
        public IBaseDataModel ReferentToBeMoved { get; private set; }
        public string PropertyName { get; private set; }
        public bool IsDataReference { get; private set; }

        /// <summary>
        /// Destination comes before source in the parameter list, so callers passing them by
        /// position must keep that order; no argument is checked, so nulls are stored as given.
        /// </summary>
        public ReferenceMovedAcrossEventArgs(IBaseDataModel destinationReferrer,
            IBaseDataModel sourceReferrer,
            IBaseDataModel referentToBeMoved, string propertyName, bool isDataReference,
            ChangeType changeType = ChangeType.NotApplicable)
            : base(changeType)
        {
            DestinationReferrer = destinationReferrer;
            SourceReferrer = sourceReferrer;
            ReferentToBeMoved = referentToBeMoved;
            PropertyName = propertyName;
            IsDataReference = isDataReference;
        }
    }
}
