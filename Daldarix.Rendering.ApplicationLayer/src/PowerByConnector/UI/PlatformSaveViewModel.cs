/*
 * Backs the dialog for saving a document to the platform, holding the file name, collab space,
 * current revision, reservation state and a revision comment limited to 110 characters. Saved
 * comments are loaded from IUserSettings.CommentsList in the constructor and written back by
 * CopyViewModelToDataModel, which also adds the current comment if it is new. The Save button's
 * enabled state is recomputed whenever reservation or new-revision state changes. It is always
 * enabled when the file is reserved and not by others, and otherwise only for a new revision. Its
 * tooltip is cleared while enabled and shows CurrentRevisionToolTip while disabled.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Controls;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls;
using Daldarix.LocalizationResources.PowerByResources;          // localization for UI
using Daldarix.Common.Base.General;

namespace PowerByConnector.UI
{
    public class PlatformSaveViewModel : BindableObject
    {
        private readonly IUserSettings          _userSettings;
        /// <summary>
        /// Maximum revision comment length; CharactersRemaining starts at this value so an empty
        /// comment shows the full 110.
        /// </summary>
        private const    int                    _CHAR_LIMIT_            = 110;
        private          string                 _fileName;
        private          string                 _collabSpace;
        private          string                 _currentRevision;
        private          string                 _currentRevisionToolTip;
        private          bool                   _isFileReserved         = false;
        private          bool                   _reservedByOthers       = false;
        private          string                 _runtimeToolTip;                             // the ToolTip shown on the Save button
        private          string                 _revisionComment;
        private          bool                   _releaseReservationAfterSave;
        private          bool                   _isSaveButtonEnabled;
        private          bool                   _isNewRevision          = false;
        private          string                 _bookmarkButtonText;

        private ICommand                        _lostFocusCommand;
        private ICommand                        _deleteComment;
        private ICommand                        _selectionChanged;
        private Comment                         _selectedComment;

        private int                             _charactersRemaining    = _CHAR_LIMIT_;

        public PlatformSaveViewModel(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            Comments = new ObservableCollection<Comment>();
            // Each stored string becomes one Comment, in stored order; the list is copied with
            // ToList before the loop.
            foreach (string commentsListItem in _userSettings.CommentsList.Cast<string>().ToList())
            {
                Comment c  = new Comment
                { Name = commentsListItem };
                Comments.Add(c);
            }
        }

        public string FileName
        {
            get => _fileName; 
            set
            {
                _fileName = value;
                RaiseThisPropertyChanged(nameof(FileName));               // for text update when Select doc is clicked
            }
        }

        public string CollabSpace
        {
            get => _collabSpace;
            set
            {
                _collabSpace = value;
                RaiseThisPropertyChanged(nameof(CollabSpace));
            }
        }

        /// <summary>
        /// this is the old revision number
        /// </summary>
        public string CurrentRevision
        {
            get => _currentRevision; 
            set
            {
                _currentRevision = value;
                // A null or empty revision means the file is not on the server yet; this only ever
                // sets IsNewRevision to true, never back to false.
                if (string.IsNullOrEmpty(value))
                    IsNewRevision = true;                                       // file is new to server
                RaiseThisPropertyChanged(nameof(CurrentRevision));              // for button enable trigger
                RaisePropertyChanged(nameof(CurrentRevisionText));              // for label text update
            }
        }

        public string CurrentRevisionToolTip
        {
            get => _currentRevisionToolTip;
            set
            {
                // RuntimeToolTip is set first, and recomputing IsSaveButtonEnabled below then
                // overwrites it with null whenever Save ends up enabled, e.g. for a file reserved
                // and not by others.
                _currentRevisionToolTip = RuntimeToolTip = value;
                RaiseThisPropertyChanged(nameof(CurrentRevisionToolTip));       // for Save button ToolTip
                if (!IsFileReserved)
                    IsSaveButtonEnabled = IsNewRevision;
                else if (ReservedByOthers)
                    IsSaveButtonEnabled = IsNewRevision;
                else 
                    IsSaveButtonEnabled = true;
            }
        }

        public string ReserveStatus
        {
            get => IsFileReserved              ? PowerByResource.IEC_Locked        // "Locked"
                                               : PowerByResource.IEC_Unlocked;     // "Unlocked"
        }

        public bool IsFileReserved
        {
            get => _isFileReserved;
            set
            {
                _isFileReserved = value;
                RaiseThisPropertyChanged(nameof(IsFileReserved));
                RaisePropertyChanged(nameof(ReserveStatus));                 // triggers update for "Status: Locked/Unlocked"
                // Same rule as the other setters: an unreserved file, or one reserved by others,
                // enables Save only for a new revision, and a file reserved and not by others
                // always enables it.
                if (!_isFileReserved)
                    IsSaveButtonEnabled = IsNewRevision;
                else if (ReservedByOthers)
                    IsSaveButtonEnabled = IsNewRevision;
                else 
                    IsSaveButtonEnabled = true;
            }
        }

        public bool ReservedByOthers
        {
            get => _reservedByOthers;
            set
            {
                _reservedByOthers = value;
                // Being reserved by others forces a new revision, whose setter recomputes the
                // button; otherwise the button rule is applied here directly. This setter raises
                // no change notification of its own.
                if(_reservedByOthers)
                    IsNewRevision = true;
                else if (!IsFileReserved)
                    IsSaveButtonEnabled = IsNewRevision;
                else 
                    IsSaveButtonEnabled = true;
            }
        }

        public string RuntimeToolTip
        {
            get => _runtimeToolTip;
            set
            {
                _runtimeToolTip = value;
                RaiseThisPropertyChanged(nameof(RuntimeToolTip));                 // triggers update for the Save button ToolTip
            }
        }

        public string CurrentRevisionText
        {
            // With no revision only the label is shown; with CurrentRevision "3" the label is
            // followed by ": 3".
            get => string.IsNullOrEmpty(CurrentRevision) ? PowerByResource.Current_Revision        // "Current Revision"
                                                         : $"{PowerByResource.Current_Revision}: {CurrentRevision}";
        }

        public string RevisionComment
        {
            get => _revisionComment;
            set
            {
                // Null counts as length 0. Over-long input is rejected and the old text is kept:
                // with the limit of 110, a 120-character value gives -10 and is ignored, while a
                // 100-character value is stored and leaves 10.
                int remainingChars = _CHAR_LIMIT_ - (value?.Length ?? 0);
                if (remainingChars < 0) return;                                 // limit chars at our end
                _revisionComment = value;
                RaiseThisPropertyChanged(nameof(RevisionComment));              // for text update when new comment is selected or entered
                CharactersRemaining = remainingChars;
            }
        }

        public int CharactersRemaining
        {
            get => _charactersRemaining;
            set
            {
                _charactersRemaining = value;
                RaiseThisPropertyChanged(nameof(CharactersRemaining));
            }
        }

        public bool ReleaseReservationAfterSave
        {
            get => _releaseReservationAfterSave;
            set
            {
                _releaseReservationAfterSave = value;
                RaiseThisPropertyChanged(nameof(ReleaseReservationAfterSave));  // for checkbox update
            }
        }

        public bool IsSaveButtonEnabled
        {
            get => _isSaveButtonEnabled;
            set
            {
                _isSaveButtonEnabled = value;
                // The explanatory tooltip appears only while Save is disabled; enabling clears it.
                RuntimeToolTip = value ? null : CurrentRevisionToolTip;

                RaiseThisPropertyChanged(nameof(IsSaveButtonEnabled));            // for Save button status
            }
        }

        public bool IsNewRevision
        {
            get => _isNewRevision;
            set
            {
                _isNewRevision = value;
                RaiseThisPropertyChanged(nameof(IsNewRevision));
                // The release-reservation checkbox is enabled only for an existing revision, so it
                // is re-notified whenever this flag changes.
                RaisePropertyChanged(nameof(IsReleaseReservationAfterSaveEnabled));
                if (!IsFileReserved)
                    IsSaveButtonEnabled = IsNewRevision;
                else if (ReservedByOthers)
                    IsSaveButtonEnabled = IsNewRevision;
                else 
                    IsSaveButtonEnabled = true;
            }
        }

        public string BookmarkButtonText
        {
            // A null or empty stored text falls back to the localized add-bookmark label.
            get => string.IsNullOrEmpty(_bookmarkButtonText) ? PowerByResource.PM_Add_Bookmark_Button : _bookmarkButtonText; // "Add Bookmark"
            set
            {
                _bookmarkButtonText = value;
                RaiseThisPropertyChanged(nameof(BookmarkButtonText));
            }
        }

        public ICommand LostFocusCommand
        {
            get => _lostFocusCommand ?? (_lostFocusCommand = new RelayCommand(param =>
                {
                    // Re-notifies FileName so that bindings reread it when focus leaves the field.
                    RaisePropertyChanged(nameof(FileName));
                }));
        }

        public ICommand DeleteComment
        {
            get => _deleteComment ?? (_deleteComment = new RelayCommand(param =>
                {
                    // The parameter is the Comment to drop; the command can run only while the
                    // list is non-empty.
                    Comments.Remove(param as Comment);
                    RaisePropertyChanged(nameof(Comments));
                }, param => Comments.Count > 0));                                         
        }
       
        public ICommand SelectionChanged
        {
            get => _selectionChanged ?? (_selectionChanged = new RelayCommand(param =>
                                               {
                                                   // The text goes through the RevisionComment setter,
                                                   // so a stored comment longer than the limit is not
                                                   // applied.
                                                   if (param is Comment)
                                                       RevisionComment = ((Comment)param).Name;
                                                   SelectedComment    = null;        // lack of reset caused the combobox panel to stay open
                                               }));
        }

        public ObservableCollection<Comment> Comments { get; set; }

        public Comment SelectedComment
        {
            get => _selectedComment;
            set
            {
                _selectedComment = value;
                RaiseThisPropertyChanged(nameof(SelectedComment));
            }
        }

        public bool IsReleaseReservationAfterSaveEnabled => !IsNewRevision;     // enables checkbox

        public void CopyViewModelToDataModel()
        {
            // First replaces the stored list with an empty collection. Then it adds the current
            // comment to Comments if it is non-empty and not already an exact, case-sensitive
            // match. Finally it writes every comment name back in list order. Deleted comments
            // therefore drop out of settings, and calling this twice does not duplicate the
            // current comment.
            _userSettings.CommentsList = new System.Collections.Specialized.StringCollection();
            if(!string.IsNullOrEmpty(RevisionComment)
                  && !Comments.Any(com => com.Name.Equals(RevisionComment)))
            {
                Comment addNewComment = new Comment { Name = RevisionComment };
                Comments.Add(addNewComment);                                         // adds current comment to dropdown
            }
            _userSettings.CommentsList.AddRange(Comments.Select(comment => comment.Name).ToArray());  // adds comments to comment list 
        }
    }

    // Comment class for ComboBox interface
    public class Comment : BindableObject, ISmartComboBoxItem
    {
        /// <summary>
        /// Dropdown entry: Name holds the comment text and raises change notifications, while
        /// Locked is a plain property without notification.
        /// </summary>
        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaiseThisPropertyChanged(nameof(Name));
            }
        }

        public bool Locked { get; set; }

    }
}
