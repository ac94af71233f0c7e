/*
 * Holds what a PDM vault reports for one file for binding: vault and workflow state, checkout
 * details and version numbers. Assigning History rebuilds the Versions menu items on the
 * dispatcher, and UpdateStates rebuilds the Transitions menu items there too. CurrentVersion falls
 * back to VersionChangedTo until it is set explicitly, and VersionChangedTo reports -1 whenever
 * its value lies outside the range 1 to TotalVersions. LocalVersionDisplay depends on both
 * CurrentVersion and TotalVersions, and their setters refresh it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections.ObjectModel;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.DataModel.ViewModels;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class PDMVaultViewModel : DispatcherViewModel
    {
        /// <summary>
        /// One menu entry: its displayed header and the number passed as the command parameter.
        /// </summary>
        public struct MenuItem
        {
            public string Header { get; set; }
            public int CommandParameterNo { get; set; }
        }

        private bool _isPdmMenuVisible;
        private bool allowPdmVaultUtility;
        private string vaultName;
        private string workFlowState;
        private bool _isCheckOut;
        private string checkOutBy;
        private string checkedOutIn;
        private int toatalVersions;
        private ObservableCollection<MenuItem> versions = new ObservableCollection<MenuItem>();
        private ObservableCollection<MenuItem> transitions = new ObservableCollection<MenuItem>();
        public string fileName { get; set; } = string.Empty;
        private int _versionChangedTo = -1;
        /// <summary>
        /// -1 marks that no current version has been set yet, which makes CurrentVersion use
        /// VersionChangedTo instead.
        /// </summary>
        private int _currentVersion = -1;   

        public PDMVaultViewModel()
        {
            Versions = new ObservableCollection<MenuItem>();
        }

        #region Properties

        public bool KeepCheckOut { get; set; }
        public bool OverrideCurrentVersion { get; set; }
        public string CommentText { get; set; }

        /// <summary>
        /// This setter and several below notify on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsPDMMenuVisible
        {
            get { return _isPdmMenuVisible; }
            set
            {
                if (_isPdmMenuVisible != value)
                {
                    _isPdmMenuVisible = value;
                }
                RaiseThisPropertyChanged("IsPDMMenuVisible");
            }
        }

        public bool AllowPdmVaultUtility
        {
            get
            {
                return allowPdmVaultUtility;
            }
            set
            {
                if (allowPdmVaultUtility != value)
                {
                    allowPdmVaultUtility = value;
                }
                RaiseThisPropertyChanged("AllowPdmVaultUtility");
            }
        }

        /// <summary>
        /// Compares the two strings with ordinal, case-sensitive ==, so two nulls count as a match.
        /// No notification is raised for this property when either side changes.
        /// </summary>
        public bool IsUserMatch => CurrentLoggedInUser == CheckOutBy;

        public string VaultName
        {
            get { return vaultName; }
            set
            {
                vaultName = value;
                RaiseThisPropertyChanged("VaultName");
            }
        }

        public string CurrentLoggedInUser { get; set; }

        /// <summary>
        /// Formats CurrentVersion and TotalVersions through a localized pattern; it is recomputed
        /// on each read.
        /// </summary>
        public string LocalVersionDisplay => string.Format(LocalizationResources.PDMResources.PdmVaultResource.Version_Display, CurrentVersion, TotalVersions);

        public string WorkFlowState
        {
            get { return workFlowState; }
            set
            {
                workFlowState = value; RaiseThisPropertyChanged("WorkFlowState");
            }
        }

        public bool IsCheckOut
        {
            get { return _isCheckOut; }
            set
            {
                if (_isCheckOut != value)
                {
                    _isCheckOut = value;
                }
                RaiseThisPropertyChanged("IsCheckOut");
            }
        }

        public string CheckOutBy
        {
            get { return checkOutBy; }
            set
            {
                checkOutBy = value;
                RaiseThisPropertyChanged("CheckOutBy");
            }
        }

        public string CheckedOutIn
        {
            get { return checkedOutIn; }
            set
            {
                checkedOutIn = value; RaiseThisPropertyChanged("CheckedOutIn");
            }
        }

        public int VersionChangedTo
        {
            get
            {
                // With TotalVersions at 5, a stored 3 is returned as 3, while a stored 0 or 6
                // returns -1. The setter stores any value and raises no notification.
                if (_versionChangedTo > TotalVersions || _versionChangedTo <= 0)
                {
                    return -1;
                }
                return _versionChangedTo;
            }
            set
            {
                _versionChangedTo = value;
            }
        }

        public int CurrentVersion
        {
            get
            {
                // Zero counts as set here, so after an assignment of 0 the getter returns 0. With
                // the field still at -1, a stored VersionChangedTo of 2 and a TotalVersions of 4,
                // the getter returns 2.
                if (_currentVersion >= 0)
                {
                    return _currentVersion;
                }
                return VersionChangedTo;
            }
            set
            {
                if (_currentVersion != value)
                {
                    _currentVersion = value;
                }
                RaiseThisPropertyChanged("CurrentVersion");
                RaisePropertyChanged("LocalVersionDisplay");
            }
        }

        public int TotalVersions
        {
            get { return toatalVersions; }
            set
            {
                if (toatalVersions != value)
                {
                    toatalVersions = value;
                }
                RaiseThisPropertyChanged("TotalVersions");
                RaisePropertyChanged("LocalVersionDisplay");
            }
        }

        public struct VersionInformation
        {
            public int VersionNo;
            public string UserName;
            public DateTime VersionDate;
            public string Comment;
        }

        private ReadOnlyCollection<VersionInformation> history = new ReadOnlyCollection<VersionInformation>(new List<VersionInformation>());

        public ReadOnlyCollection<VersionInformation> History
        {
            get { return history; }
            set
            {
                // Compares by reference, so reassigning the same collection skips the rebuild.
                if (value == history) return;
                history = value;
                // Dispatcher.Invoke runs the clear and each add on the dispatcher thread and waits
                // for it, so Versions is complete before notification. A header pads the version
                // number to two digits (7 becomes "07"), passes the user name and comment through
                // Truncate with limits of 20 and 40, and formats the date with the "g" pattern.
                Dispatcher.Invoke(() => { Versions.Clear(); });
                foreach (var entry in history)
                {
                    Dispatcher.Invoke(() =>
                    {
                        Versions.Add(new MenuItem {Header = string.Format("{0:D2}   {1}   {2}   {3}", entry.VersionNo, entry.UserName.Truncate(20, @"..."), entry.VersionDate.ToString("g"), entry.Comment.Truncate(40, @"...")), CommandParameterNo = entry.VersionNo});
                    });
                }
                RaiseThisPropertyChanged("History");
            }
        }

        /// <summary>
        /// This getter-only collection is created once in the constructor and is only cleared and
        /// refilled, so bindings keep the same instance.
        /// </summary>
        public ObservableCollection<MenuItem> Versions { get; }

        public ICollection<MenuItem> Transitions => transitions;

        #endregion

        #region Methods

        /// <summary>
        /// The counter increments inside the dispatcher delegate, so transitions are numbered from
        /// 1 in list order: ["Approve", "Reject"] becomes 1 Approve and 2 Reject. Because the
        /// earlier list is cleared first, each call replaces it, and the call returns only after
        /// the dispatcher has finished.
        /// </summary>
        public void UpdateStates(List<string> tempList)
        {
            var i = 0;
            Dispatcher.Invoke(() =>
            {
                transitions.Clear();
                foreach (var t in tempList)
                {
                    transitions.Add(new MenuItem { CommandParameterNo = ++i, Header = t });
                }
            });
        }

        #endregion
    }
}
