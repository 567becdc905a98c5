/*
 * Drives the schedule-and-options step of a backup-job wizard as a Prism view model. LoadData
 * builds selectable item lists for schedule type, week of month, weekday, day of month,
 * compression and encryption, and the setters keep each list's checked flag in step with the
 * selected value. All steps share one BackupNaviInfo, stored in the navigation parameters under
 * PARAM_KEY_BACKUP_JOBUTILITY, which holds the TempJob being edited and the OriginalJob.
 * OnNavigatedTo stores those parameters, Loaded copies the job's settings into properties, and
 * SaveData writes them back into TempJob whenever the user leaves or goes forward. Going forward
 * either opens the upgrade view, when IsLicenseLimited is true, or commits TempJob into
 * OriginalJob on a background delegate and then adds or updates and starts the job. The
 * IsLicenseLimited getter also recomputes CanGoForward, so raising its change notification
 * re-evaluates the forward button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using BackItUp.Common;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.CommonUtility;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.Navigation;
using BIUCore;
using BIUCore.Cloud;
using BIUCore.Error;
using BIUCore.Models;
using Utilities.Common;
using BackItUp.NLogger;
using BackItUp.Infrastructure.EllemexAPIWrapper;

namespace BackItUp.Modules.Backup
{
    // BackupOptionView view model
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class BackupOptionViewModel : ViewModelBase, IViewInfo, IEllemexGuideTracking, INavigationAware, INavigationExtension, ICleanup
    {
        // Navigation journal
        private Microsoft.Practices.Prism.Regions.IRegionNavigationJournal navigationJournal;

        /// <summary>
        /// Get region manager
        /// </summary>
        [Import]
        public Microsoft.Practices.Prism.Regions.IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Supplied by the importing constructor. Loaded uses it to publish CurrentViewUpdatedEvent
        /// with this instance.
        /// </summary>
        public Microsoft.Practices.Prism.Events.IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// The five commands are created once, in InitCommands from the constructor. Each uses the
        /// base class's CanExcute predicate, and the private setters keep bindings on the same
        /// command objects.
        /// </summary>
        public ICommand GoBackCommand { get; private set; }

        public ICommand GoForwardCommand { get; private set; }

        /// <summary>
        /// Bound to the schedule-type buttons. OnCheckedChangedCommand acts only when the parameter
        /// is a JobScheduleType.
        /// </summary>
        public ICommand CheckedChangedCommand { get; private set; }

        /// <summary>
        /// Bound to the compression buttons. It acts only on a CompressionTypes parameter, and the
        /// SelectCompressionType setter does the rest.
        /// </summary>
        public ICommand CompressionCheckedChangedCommand { get; private set; }

        /// <summary>
        /// Bound to the encryption buttons. It acts only on a bool parameter, which matches the
        /// false and true IDs of EncryptionItems.
        /// </summary>
        public ICommand EncryptionCheckedChangedCommand { get; private set; }

        private bool _isShowUpgrade = true;

        /// <summary>
        /// Filled through IsNewJob from naviInfo.IsCreateNew in UpdateFromBackupJobData. The
        /// SelectCompressionType setter reads the field directly to decide which options stay
        /// enabled.
        /// </summary>
        private bool _isNewJob;

        /// <summary>
        /// Holds an explicit run-now request. RunNowPlease ORs it with conditions that can make the
        /// result true on their own.
        /// </summary>
        private bool _runNowPlease;

        /// <summary>
        /// Makes Cleanup run its body at most once, whether the explicit Cleanup call or the
        /// finalizer comes first.
        /// </summary>
        private bool _alreadyDisposed;

        public bool IsNewJob
        {
            get
            {
                return _isNewJob;
            }

            set
            {
                _isNewJob = value;
                // RunNowPlease also depends on IsNewJob, so both notifications are raised.
                RaisePropertyChanged("IsNewJob");
                RaisePropertyChanged("RunNowPlease");
            }
        }

        public bool RunNowPlease
        {
            get
            {
                // A new job, a Manually schedule or a Continuous schedule each force true. For
                // example, editing an existing Weekly job with no explicit request gives false, so
                // SaveAndStartBackup only updates and activates the job without starting it.
                return _runNowPlease || IsNewJob 
                                     || SelectedScheduleType == JobScheduleType.Manually
                                     || SelectedScheduleType == JobScheduleType.Continuous;
            }

            // Setting false cannot turn the result off while any of the getter's other conditions
            // holds.
            set
            {
                _runNowPlease = value;
                RaisePropertyChanged("RunNowPlease");
            }
        }

        public string BackupNameErrorMessage
        {
            get
            {
                // Trimming makes a name of only spaces count as empty. For example, "   " becomes
                // "" and yields IDS_JOB_NAME_EMPTY. The untrimmed BackupName is still what
                // SaveData stores.
                string inputedName = BackupName != null ? BackupName.Trim() : null;
                if (string.IsNullOrEmpty(inputedName))
                {
                    return ResourceProvider.LoadString("IDS_JOB_NAME_EMPTY");
                }
                else if (Utility.ContainsInvalidCharacters(inputedName))
                {
                    // The second argument is only the character list shown in the message. Which
                    // characters are rejected is decided by Utility.ContainsInvalidCharacters.
                    return string.Format(ResourceProvider.LoadString("IDS_BACKUP_NAME_INVALID_CHARACTER"), "\\, /, :, *, ?, \", <, >, |, $, .");
                }
                else
                {
                    // A null result means the name is valid. IsLicenseLimited and the
                    // PasswordVerify setter test for null to decide CanGoForward.
                    return null;
                }
            }
        }

        private JobScheduleType _selectedScheduleType = JobScheduleType.Manually;

        public bool IsShowContiousDetails
        {
            get
            {
                return true == (SelectedScheduleType == JobScheduleType.Continuous);
            }
        }

        public bool IsShowManuallyDetails
        {
            get
            {
                return true == (SelectedScheduleType == JobScheduleType.Manually);
            }
        }

        public bool IsShowUpgrade
        {
            get
            {
                return _isShowUpgrade;
            }

            set
            {
                if (_isShowUpgrade != value)
                {
                    _isShowUpgrade = value;
                    RaisePropertyChanged("IsShowUpgrade");
                }
            }
        }

        /// <summary>
        /// LoadData fills this list with Manually, Monthly, Weekly and Daily in that order.
        /// RefreshPresentationSourceItems appends or removes Continuous according to the job
        /// target. Each item's ID holds the JobScheduleType, which the setters cast back.
        /// </summary>
        public ObservableCollection<PresentationSourceItem> ScheduleItems { get; private set; }

        /// <summary>
        /// IDs are WeekOfMonth values, used when a monthly job runs on a week-of-month and weekday.
        /// </summary>
        public ObservableCollection<PresentationSourceItem> MonthlyTypeItems { get; private set; }

        /// <summary>
        /// IDs are DayOfWeek values. The list serves both weekly jobs and the weekday part of
        /// monthly jobs.
        /// </summary>
        public ObservableCollection<PresentationSourceItem> WeeklyTypeItems { get; private set; }

        /// <summary>
        /// IDs are 1 through 31, plus -1 for the last day of the month on Vista or later. These
        /// match the values SelectDay and NthDayOfMonth use.
        /// </summary>
        public ObservableCollection<PresentationSourceItem> DayItems { get; private set; }

        /// <summary>
        /// Get or Set Select Schedule Type
        /// </summary>
        public JobScheduleType SelectedScheduleType
        {
            get
            {
                return _selectedScheduleType;
            }

            // A value with no matching item in ScheduleItems is ignored and the previous selection
            // stays. For example, Continuous is ignored for a hard-disk job, because
            // RefreshPresentationSourceItems removed that item. Only the matching item is set to
            // checked here, and the other items' flags are left as they were.
            private set
            {
                PresentationSourceItem item = ScheduleItems.FirstOrDefault(o => (JobScheduleType)o.ID == value);
                if (item == null)
                {
                    return;
                }

                item.IsChecked = true;
                _selectedScheduleType = value;

                // These properties all derive from the schedule type. Raising IsLicenseLimited
                // makes a bound view read its getter again, which also recomputes CanGoForward.
                RaisePropertyChanged("SelectedScheduleType");
                RaisePropertyChanged("IsShowContiousDetails");
                RaisePropertyChanged("IsShowManuallyDetails");
                RaisePropertyChanged("IsChecked");
                RaisePropertyChanged("HasWeekNumber");
                RaisePropertyChanged("HasDayOfMonth");
                RaisePropertyChanged("HasDayOfWeek");
                RaisePropertyChanged("HasTimePicker");
                RaisePropertyChanged("IsShowUpgradeForSchedule");
                RaisePropertyChanged("IsLicenseLimited");
                RaisePropertyChanged("RunNowPlease");

                // Each accepted schedule change is reported to the guide-tracking helper with the
                // current state of this view model.
                EllemexGuideHelper.SendEllemexGuideTracking(this);
            }
        }

        /// <summary>
        /// LoadData replaces this default with the current week of the month, and a saved Monthly
        /// week-day job replaces it again.
        /// </summary>
        WeekOfMonth _selectedMonthlyType = WeekOfMonth.First;

        public WeekOfMonth SelectedMonthlyType
        {
            get
            {
                return _selectedMonthlyType;
            }

            set
            {
                _selectedMonthlyType = value;
                RaisePropertyChanged("SelectedMonthlyType");
            }
        }

        /// <summary>
        /// LoadData replaces this default with today's weekday.
        /// </summary>
        DayOfWeek _selectedWeeklyType = DayOfWeek.Monday;

        public DayOfWeek SelectedWeeklyType
        {
            get
            {
                return _selectedWeeklyType;
            }

            set
            {
                _selectedWeeklyType = value;
                RaisePropertyChanged("SelectedWeeklyType");
            }
        }

        /// <summary>
        /// Holds 1 through 31, or -1 for the last day, matching the DayItems IDs. SaveData stores
        /// it as NthDayOfMonth in day mode.
        /// </summary>
        int _selectDay = 1;
        public int SelectDay
        {
            get
            {
                return _selectDay;
            }

            set
            {
                _selectDay = value;
                RaisePropertyChanged("SelectDay");
            }
        }

        /// <summary>
        /// This flag and _isUseWeekDayInMonthly select the monthly mode. UpdateFromBackupJobData
        /// always sets them to opposite values. SaveData tests the day flag first, so day mode wins
        /// if both are true. If both are false, the monthly mode fields keep their defaults.
        /// </summary>
        private bool _isUseDayInMonthly;

        public bool IsUseDayInMonthly
        {
            get
            {
                return _isUseDayInMonthly;
            }

            set
            {
                if (_isUseDayInMonthly != value)
                {
                    _isUseDayInMonthly = value;
                    RaisePropertyChanged("IsUseDayInMonthly");
                }
            }
        }

        /// <summary>
        /// Starts empty, so IsLicenseLimited keeps CanGoForward false until a name is set.
        /// </summary>
        private string _backupName = string.Empty;

        public string BackupName
        {
            get
            {
                return _backupName;
            }

            set
            {
                if (_backupName != value)
                {
                    _backupName = value;
                    RaisePropertyChanged("BackupName");
                    RaisePropertyChanged("BackupNameErrorMessage");
                }
                // Raised even when the name is unchanged, so every assignment re-evaluates the
                // license state and the forward button.
                RaisePropertyChanged("IsLicenseLimited");
            }
        }

        private bool _canEditName;

        /// <summary>
        /// Returns _canEditName as it stands. Nothing in this class assigns it.
        /// </summary>
        public bool IsNameReadOnly
        {
            get
            {
                return _canEditName;
            }

            set
            {
                if (_canEditName != value)
                {
                    _canEditName = value;
                    RaisePropertyChanged("IsNameReadOnly");
                }
            }
        }

        private bool _IsJobNameFocused;

        public bool IsJobNameFocused
        {
            get
            {
                return _IsJobNameFocused;
            }

            set
            {
                if (_IsJobNameFocused != value)
                {
                    _IsJobNameFocused = value;
                    RaisePropertyChanged("IsJobNameFocused");
                }
            }
        }

        private bool _isUseWeekDayInMonthly = true;

        public bool IsUseWeekDayInMonthly
        {
            get
            {
                return _isUseWeekDayInMonthly;
            }

            set
            {
                if (_isUseWeekDayInMonthly != value)
                {
                    _isUseWeekDayInMonthly = value;
                    RaisePropertyChanged("IsUseWeekDayInMonthly");
                }
            }
        }

        /// <summary>
        /// HasDayOfMonth and HasWeekNumber are both true only for Monthly. HasDayOfWeek adds
        /// Weekly, and HasTimePicker adds Daily. Each is raised from the SelectedScheduleType
        /// setter.
        /// </summary>
        public bool HasDayOfMonth
        {
            get
            {
                return SelectedScheduleType == JobScheduleType.Monthly;
            }
        }

        public bool HasWeekNumber
        {
            get
            {
                return SelectedScheduleType == JobScheduleType.Monthly;
            }
        }

        public bool HasDayOfWeek
        {
            get
            {
                return HasWeekNumber || (SelectedScheduleType == JobScheduleType.Weekly);
            }
        }

        public bool HasTimePicker
        {
            get
            {
                // False for Manually and Continuous. In those cases SaveData stores the current
                // time without applying DailyTime.
                return HasDayOfWeek || (SelectedScheduleType == JobScheduleType.Daily);
            }
        }

        /// <summary>
        /// Backing value for DailyTime. Assigning the field directly skips the change notification.
        /// </summary>
        public TimeSpan _dailyTime;

        /// <summary>
        /// Only Hours and Minutes reach the saved schedule, and seconds are dropped. For example,
        /// 14:30:45 saves as 14:30:00 today.
        /// </summary>
        public TimeSpan DailyTime
        {
            get
            {
                return _dailyTime;
            }

            set
            {
                _dailyTime = value;
                RaisePropertyChanged("DailyTime");
            }
        }

        /// <summary>
        /// IDs are CompressionTypes values. The None item starts checked, matching the default
        /// _selectCompressionType.
        /// </summary>
        public ObservableCollection<PresentationSourceItem> CompressionItems { get; private set; }

        /// <summary>
        /// IDs are false ("none") and true ("encrypt"). The false item starts checked, matching
        /// IsEncryption's initial false.
        /// </summary>
        public ObservableCollection<PresentationSourceItem> EncryptionItems { get; private set; }

        /// <summary>
        /// Compression Type
        /// </summary>
        public enum CompressionTypes
        {
            /// <summary>
            /// SaveData maps None to IsArchive false with level_default, Normal to level_normal,
            /// and High to level_high. Both Normal and High set IsArchive true.
            /// </summary>
            None,
            Normal,
            High
        }

        /// <summary>
        /// Defaults to None, the first enum member.
        /// </summary>
        CompressionTypes _selectCompressionType;

        public CompressionTypes SelectCompressionType
        {
            get
            {
                return _selectCompressionType;
            }

            // The setter has no equality guard, so assigning the current value reruns all of its
            // side effects.
            set
            {
                _selectCompressionType = value;

                if (_selectCompressionType == CompressionTypes.None)
                {
                    // With no compression, the compression choice stays enabled only for a new
                    // job. Encryption is switched off and disabled, because encryption is offered
                    // only together with compression.
                    IsEnableCompression = _isNewJob;
                    // The chained assignment sets IsEnableEncryption to false and then
                    // IsEncryption to false.
                    IsEncryption = IsEnableEncryption = false;

                    foreach (PresentationSourceItem item in EncryptionItems)
                    {
                        // Checks the item whose ID is false and unchecks the one whose ID is true,
                        // so the display shows "no encryption".
                        item.IsChecked = !(bool)item.ID;
                    }
                }
                else
                {
                    IsEnableCompression = true;
                    // Encryption becomes available only for a new job. For example, choosing
                    // Normal on a new job enables both options, while on an edited job it leaves
                    // encryption disabled.
                    IsEnableEncryption = _isNewJob;
                }

                foreach (PresentationSourceItem item in CompressionItems)
                {
                    // Exactly one compression item ends up checked, the one equal to the new
                    // selection.
                    item.IsChecked = (CompressionTypes)item.ID == SelectCompressionType;
                }

                RaisePropertyChanged("SelectCompressionType");
                RaisePropertyChanged("IsShowUpgradeForOptions");
                RaisePropertyChanged("IsLicenseLimited");

                EllemexGuideHelper.SendEllemexGuideTracking(this);
            }
        }

        private bool _isEncryption;

        public bool IsEncryption
        {
            get
            {
                return _isEncryption;
            }

            set
            {
                if (_isEncryption != value)
                {
                    // Both password fields are cleared on every toggle, so switching encryption
                    // off and on asks for a new password. The Password setter's own notifications
                    // run before this setter raises its own.
                    _isEncryption = value;
                    Password = string.Empty;
                    PasswordVerify = string.Empty;

                    foreach (PresentationSourceItem item in EncryptionItems)
                    {
                        // Keeps the checked encryption item equal to the new value.
                        item.IsChecked = (bool)item.ID == IsEncryption;
                    }

                    RaisePropertyChanged("IsEncryption");
                    RaisePropertyChanged("IsShowUpgradeForOptions");
                    RaisePropertyChanged("IsLicenseLimited");
                    RaisePropertyChanged("PasswordErrorMessage");

                    EllemexGuideHelper.SendEllemexGuideTracking(this);
                }
            }
        }

        private string _password;

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                if (_password != value)
                {
                    _password = value;
                    RaisePropertyChanged("Password");
                    RaisePropertyChanged("PasswordErrorMessage");
                    RaisePropertyChanged("IsLicenseLimited");

                    // This setter can only block going forward. CanGoForward is turned on again
                    // through the PasswordVerify setter or the IsLicenseLimited getter.
                    if (PasswordErrorMessage != null)
                    {
                        CanGoForward = false;
                    }
                }
            }
        }

        private string _passwordVerify;

        public string PasswordVerify
        {
            get
            {
                return _passwordVerify;
            }

            set
            {
                if (_passwordVerify != value)
                {
                    _passwordVerify = value;
                    RaisePropertyChanged("PasswordVerify");
                    RaisePropertyChanged("PasswordErrorMessage");

                    // Unlike the Password setter, this sets CanGoForward both ways. It considers
                    // only the password and name errors, not the license.
                    if (PasswordErrorMessage != null || BackupNameErrorMessage != null)
                    {
                        CanGoForward = false;
                    }
                    else
                    {
                        CanGoForward = true;
                    }
                }
            }
        }

        /// <summary>
        /// The checks run in order: empty, shorter than 8 characters, then not equal to the verify
        /// field. For example, "abc" gives the length message, and "abcd1234" against "abcd123"
        /// gives the mismatch message. The result is null whenever encryption is off or disabled.
        /// </summary>
        public string PasswordErrorMessage
        {
            get
            {
                if (!IsEncryption || !IsEnableEncryption)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(Password))
                {
                    return ResourceProvider.LoadString("IDS_INPUT_PASSWORD");
                }
                else if (Password.Length < 8)
                {
                    return ResourceProvider.LoadString("IDS_LENGTH_MORE_THAN");
                }
                else if (!string.Equals(Password, PasswordVerify))
                {
                    return ResourceProvider.LoadString("IDS_PASSWORD_NOT_SAME");
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Compression starts enabled. The SelectCompressionType setter and UpdateFromBackupJobData
        /// narrow it later.
        /// </summary>
        private bool _isEnableCompression = true;

        public bool IsEnableCompression
        {
            get
            {
                return _isEnableCompression;
            }

            set
            {
                if (_isEnableCompression != value)
                {
                    _isEnableCompression = value;
                    RaisePropertyChanged("IsEnableCompression");
                }

                // Raised on every assignment, because IsOptionEnabled combines both enable flags.
                RaisePropertyChanged("IsOptionEnabled");
            }
        }

        private bool _isEnableEncryption;

        public bool IsEnableEncryption
        {
            get
            {
                return _isEnableEncryption;
            }

            set
            {
                if (_isEnableEncryption != value)
                {
                    _isEnableEncryption = value;
                    RaisePropertyChanged("IsEnableEncryption");
                    RaisePropertyChanged("PasswordErrorMessage");
                }

                RaisePropertyChanged("IsOptionEnabled");
            }
        }

        public bool IsOptionEnabled
        {
            get
            {
                // Copy backups never allow these options, whatever the two enable flags say.
                // Otherwise either flag is enough.
                BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (naviInfo != null && naviInfo.TempJob.ExtendJobTarget.IsCopyBackup)
                {
                    return false;
                }

                return IsEnableEncryption || IsEnableCompression;
            }
        }

        private bool isCloudAccountChanged;
        /// <summary>
        /// Only _myCloud_Notify assigns this, and only ever to true.
        /// </summary>
        public bool IsCloudAccountChanged
        {
            get
            {
                return isCloudAccountChanged;
            }
            set
            {
                isCloudAccountChanged = value;
                RaisePropertyChanged("IsCloudAccountChanged");
            }
        }

        /// <summary>
        /// -1 means not yet fetched. The first read of IsEnabledProOverlayByVariant calls
        /// Utility.GetVariant and caches the result. Any variant other than 1 marks items as pro
        /// features.
        /// </summary>
        int variant = -1;
        public bool IsEnabledProOverlayByVariant
        {
            get
            {
                if (variant == -1)
                {
                    variant = Utility.GetVariant();
                }

                return variant != 1;
            }
        }

        /// <summary>
        /// Chooses between the options panel and the schedule panel. ContextOperationLevelThree and
        /// ExtraMessage report different values depending on it.
        /// </summary>
        bool isShowOptions = false;
        /// <summary>
        /// Get or set whether or not show options
        /// </summary>
        public bool IsShowOptions
        {
            get
            {
                return isShowOptions;
            }
            set
            {
                if (isShowOptions != value)
                {
                    // Each real change is tracked as a page view of the panel now shown, followed
                    // by a guide-tracking report.
                    isShowOptions = value;
                    // track page
                    if (isShowOptions)
                    {
                        BackItUp.Common.AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.FileBackupOptions);
                    }
                    else
                    {
                        BackItUp.Common.AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.FileBackupSchedule);
                    }

                    RaisePropertyChanged("IsShowOptions");
                    EllemexGuideHelper.SendEllemexGuideTracking(this);
                }
            }
        }

        /// <summary>
        /// True while SaveAndStartBackupAsync is saving and starting the job in the background.
        /// </summary>
        bool isStartBackup;
        /// <summary>
        /// Get or set whether or not start backup
        /// </summary>
        public bool IsStartBackup
        {
            get
            {
                return isStartBackup;
            }
            set
            {
                isStartBackup = value;
                RaisePropertyChanged("IsStartBackup");
            }
        }

        /// <summary>
        /// A copy of naviInfo.IsCreateNew taken in Loaded. Only ViewDescripton reads it, while
        /// IsNewJob carries the same flag for the rest of the class.
        /// </summary>
        bool _isCreateNew = false;

        bool isLoadingStatusBarData;

        /// <summary>
        /// Back stays disabled until OnNavigatedTo. Forward starts enabled and is narrowed by the
        /// validation paths.
        /// </summary>
        bool canGoBack;
        bool canGoForward = true;

        public bool CanGoBack
        {
            get
            {
                return canGoBack;
            }
            set
            {
                canGoBack = value;
                RaisePropertyChanged("CanGoBack");
            }
        }

        /// <summary>
        /// Written by the Password and PasswordVerify setters, the IsLicenseLimited getter,
        /// OnGoForward and OnNavigatedTo, with no change guard. The last writer decides the button
        /// state.
        /// </summary>
        public bool CanGoForward
        {
            get
            {
                return canGoForward;
            }
            set
            {
                canGoForward = value;
                RaisePropertyChanged("CanGoForward");
            }
        }

        // Constructor
        [ImportingConstructor]
        public BackupOptionViewModel(IEventAggregator eventAggregator)
        {
            // MEF supplies the aggregator. A null one is rejected before any state is built.
            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            EventAggregator = eventAggregator;

            // LoadData must fill ScheduleItems and the other lists before anything selects a
            // value, because the selection setters search those lists.
            InitCommands();
            LoadData();

           // The subscription keeps this instance reachable from DataManager.MyCloudInstance until
           // Cleanup removes the handler.
           DataManager.MyCloudInstance.Notify += new CloudNotifyEventHandler(_myCloud_Notify);
        }

        /// <summary>
        /// Detaches from the cloud events. Because the finalizer would have nothing further to do,
        /// finalization is then suppressed.
        /// </summary>
        public void Cleanup()
        {
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With isCleanup true, the handler is removed. A new delegate for the same method and
        /// instance compares equal, so the -= works. From the finalizer, isCleanup is false, so
        /// only the flag is set.
        /// </summary>
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed) return;

            if (isCleanup)
            {
                //
                //  free managed resources
                //
                DataManager.MyCloudInstance.Notify -= new CloudNotifyEventHandler(_myCloud_Notify);
            }

            _alreadyDisposed = true;
        }
        ~BackupOptionViewModel()
        {
            this.Cleanup(false);
        }

        /// <summary>
        /// The order matters. The Continuous item is added or removed before
        /// UpdateFromBackupJobData, because the SelectedScheduleType setter ignores types missing
        /// from ScheduleItems. ViewDescripton is raised after _isCreateNew is captured, because it
        /// reads that field.
        /// </summary>
        public override void Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo != null)
            {
                _isCreateNew = naviInfo.IsCreateNew;
                RaisePropertyChanged("ViewDescripton");
                RefreshPresentationSourceItems();
            }

            base.Loaded(sender, e);
            EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);

            // Runs before UpdateFromBackupJobData so that the reset schedule and option values are
            // what get loaded into the properties.
            CheckValidationForSavedOption();

            // Update PresentationSourceItems
            UpdateFromBackupJobData();
        }

        public override void Unloaded(object sender, RoutedEventArgs e)
        {
            base.Unloaded(sender, e);
        }

        /// <summary>
        /// Check validation
        /// If needed to revalidate, here we use the default invalid data
        /// </summary>
        private void CheckValidationForSavedOption()
        {
            // Makes two resets on TempJob. A snapshot job with a Continuous schedule gets a fresh
            // schedule of type None, which UpdateFromBackupJobData then turns into Manually. Any
            // non-snapshot job with an Option has its compression and password cleared, and the
            // options panel is hidden.
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo == null)
            {
                return;
            }

            // check schedule info for snapshot job
            if (naviInfo.TempJob.JobScheduleOption != null)
            {
                JobScheduleType selectedScheduleType = naviInfo.TempJob.JobScheduleOption.ScheduleType;
                if (selectedScheduleType == JobScheduleType.Continuous && naviInfo.TempJob.IsSnapshotBackup)
                {
                    naviInfo.TempJob.JobScheduleOption = new JobScheduleOption();
                    naviInfo.TempJob.JobScheduleOption.ScheduleType = JobScheduleType.None;
                }
            }

            if (naviInfo.TempJob.Option != null && !naviInfo.TempJob.IsSnapshotBackup)
            {
                naviInfo.TempJob.Option.IsArchive = false;
                naviInfo.TempJob.Option.CompressLevel = CompressLevel.level_default;
                naviInfo.TempJob.Option.IsNeedPassword = false;
                naviInfo.TempJob.Option.Password = string.Empty;

                IsShowOptions = false;
            }
        }

        /// <summary>
        /// Continuous is offered only for copy backups and OnlineBackup targets. The existence
        /// check stops repeated Loaded calls from adding it twice, and it is always appended after
        /// the four fixed items. For any other target, an existing Continuous item is removed.
        /// </summary>
        private void RefreshPresentationSourceItems()
        {
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo == null)
            {
                return;
            }

            if (naviInfo.TempJob.ExtendJobTarget.IsCopyBackup
                || naviInfo.TempJob.JobTarget == JobTarget.OnlineBackup)
            {
                bool hasItem = false;
                foreach (PresentationSourceItem item in ScheduleItems)
                {
                    if ((JobScheduleType)item.ID == JobScheduleType.Continuous)
                    {
                        hasItem = true;
                        break;
                    }
                }

                if (!hasItem)
                {
                    ScheduleItems.Add(
                        new PresentationSourceItem(JobScheduleType.Continuous)
                        {
                            Title = ResourceProvider.LoadString("IDS_CONTINOUS"),
                            Image = (ImageSource)ResourceProvider.LoadResource("IMG_Continous_Normal"),
                            ImagePressed = (ImageSource)ResourceProvider.LoadResource("IMG_Continous_Checked"),
                            IsEnable = true,
                            IsProFeature =
                                Utility.GetVariantType() != Utility.VariantType.Trial && IsEnabledProOverlayByVariant
                        });
                }
            }
            else
            {
                PresentationSourceItem item =
                    ScheduleItems.FirstOrDefault(i => (JobScheduleType)i.ID == JobScheduleType.Continuous);
                if (item != null)
                {
                    ScheduleItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Cloud notifications can arrive off the UI thread. The handler re-posts itself to the
        /// dispatcher with the same arguments, so the property changes happen on the UI thread. It
        /// does nothing when Application.Current is null.
        /// </summary>
        void _myCloud_Notify(object sender, CloudNotifyEventArgs e)
        {
            if (Application.Current == null)
            {
                return;
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<object, CloudNotifyEventArgs>(_myCloud_Notify), sender, e);
            }
            else
            {
                // The license state may have changed, so the views re-read the license-dependent
                // properties, and IsCloudAccountChanged records that a notification arrived.
                RaisePropertyChanged("IsLicenseLimited");
                RaisePropertyChanged("IsShowUpgradeForSchedule");

                IsCloudAccountChanged = true;
            }
        }

        void InitCommands()
        {
            GoBackCommand = new DelegateCommand<object>(OnGoBack, CanExcute);
            GoForwardCommand = new DelegateCommand<object>(OnGoForward, CanExcute);
            CheckedChangedCommand = new DelegateCommand<object>(OnCheckedChangedCommand, CanExcute);
            CompressionCheckedChangedCommand = new DelegateCommand<object>(OnCompressionCheckedChangedCommand, CanExcute);
            EncryptionCheckedChangedCommand = new DelegateCommand<object>(OnEncryptionCheckedChangedCommand, CanExcute);
        }

        /// <summary>
        /// Needs the journal stored by OnNavigatedTo. SaveData runs first, and sets
        /// IsCachedOptionPage, so coming back restores these selections from TempJob.
        /// </summary>
        private void OnGoBack(object obj)
        {
            if (navigationJournal == null)
            {
                LogHelper.UILogger.Error("OnGoBack navigationJournal is NULL");
                return;
            }

            SaveData();

            BackupNaviInfo naviInfo = complexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;

            Uri viewUri;
            // A new job on a non-online target goes back to the target step, registered as
            // BackupTargetEXView. Edits and online jobs go back to the sources step.
            if (naviInfo.TempJob.JobTarget != JobTarget.OnlineBackup)
            {
                if (naviInfo.IsCreateNew)
                {
                    ViewController.Instance.AddView("MainRegion", "BackupTargetEXView", typeof(BackupTargetView));
                    viewUri = new Uri("BackupTargetEXView", UriKind.Relative);
                }
                else
                {
                    ViewController.Instance.AddView("MainRegion", "BackupSourcesView", typeof(BackupSourcesView));
                    viewUri = new Uri("BackupSourcesView", UriKind.Relative);
                }
            }
            else
            {
                ViewController.Instance.AddView("MainRegion", "BackupSourcesView", typeof(BackupSourcesView));
                viewUri = new Uri("BackupSourcesView", UriKind.Relative);
            }

            // The same parameters object is passed on, so the previous step sees the same
            // BackupNaviInfo. OnNavigatedFrom then runs SaveData again, which only rewrites the
            // same values.
            NavigationParameters parameter = complexParamObject;
            RegionManager.Regions["MainRegion"].RequestNavigate(viewUri, parameter);
        }

        private void OnGoForward(object obj)
        {
            // Saves before branching, so TempJob holds the current choices on both the upgrade
            // path and the start path.
            SaveData();

            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (IsLicenseLimited)
            {
                string eventName = string.Empty;
                // Later checks overwrite earlier ones, so encryption beats compression, which
                // beats schedule. For example, a Weekly job with Normal compression reports the
                // compression event. If none applies, the name stays empty.
                if (IsShowUpgradeForSchedule)
                {
                    eventName = "Upgrade%20via%20schedule";
                }

                if (IsShowUpgradeForCompression)
                {
                    eventName = "Upgrade%20via%20compression";
                }

                if (IsShowUpgradeForEncryption)
                {
                    eventName = "Upgrade%20via%20encryption";
                }

                UpgradeSettingInfo upgradeInfo = new UpgradeSettingInfo()
                {
                    EventName = eventName,
                    Creator = UpgradeSettingInfo.JobCreator.Job,
                    ScheduleType = SelectedScheduleType,
                    Target = naviInfo.TempJob.JobTarget,
                    IsEncryption = IsEncryption,
                };

                switch (SelectCompressionType)
                {
                    case BackupOptionViewModel.CompressionTypes.None:
                        upgradeInfo.CompressionType = CompressLevel.level_default;
                        break;
                    case BackupOptionViewModel.CompressionTypes.Normal:
                        upgradeInfo.CompressionType = CompressLevel.level_normal;
                        break;
                    case BackupOptionViewModel.CompressionTypes.High:
                        upgradeInfo.CompressionType = CompressLevel.level_high;
                        break;
                }

                // The upgrade view gets the current choices, with compression mapped the same way
                // SaveData maps it.
                ViewController.Instance.GotoAccountUpgradeView(upgradeInfo, true);
            }
            else
            {
                // The encryption event is tracked only inside the compression branch, which
                // matches encryption being available only with compression.
                AnalyticsHelper.TrackEvent("FileBackupJob", SelectedScheduleType == JobScheduleType.Manually ? "Manual" : "NonManual");
                if (SelectCompressionType != BackupOptionViewModel.CompressionTypes.None)
                {
                    // Compression
                    AnalyticsHelper.TrackEvent("FileBackupJob", "Compression");
                    if (IsEncryption)
                    {
                        // Encryption
                        AnalyticsHelper.TrackEvent("FileBackupJob", "Encryption");
                    }
                }

                // Disabling forward before the background start prevents a second click from
                // starting the job twice. On a failed start it stays disabled.
                CanGoForward = false;
                SaveAndStartBackupAsync(naviInfo.OriginalJob);
            }
        }

        private void OnCheckedChangedCommand(object parameter)
        {
            // Any parameter of another type is ignored, and so is null, because the type test
            // fails for it.
            if (parameter != null && parameter is JobScheduleType)
            {
                SelectedScheduleType = (JobScheduleType)parameter;
            }
        }

        private void OnCompressionCheckedChangedCommand(object parameter)
        {
            if (parameter != null && parameter is CompressionTypes)
            {
                SelectCompressionType = (CompressionTypes)parameter;
            }
        }

        private void OnEncryptionCheckedChangedCommand(object parameter)
        {
            if (parameter != null && parameter is bool)
            {
                IsEncryption = (bool)parameter;
            }
        }

        /// <summary>
        /// Returns true when there is no BackupNaviInfo. As a side effect it recomputes
        /// CanGoForward, so every binding read updates the forward button.
        /// </summary>
        public bool IsLicenseLimited
        {
            get
            {
                bool licenseLimited = true;

                // If edit a existing job, check the JobType and target
                BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (naviInfo == null)
                {
                    return licenseLimited;
                }

                // check target obtaining logic
                JobTarget target = JobTarget.Unknown;
                // Once a target has been picked in this wizard run (always so for a new job, whose
                // cloud target the type step sets), it wins over the one stored on the saved job.
                if (naviInfo.IsCachedTargetPage || naviInfo.IsCreateNew)
                {
                    target = naviInfo.TempJob.JobTarget;
                }
                else
                {
                    target = naviInfo.OriginalJob.JobTarget;
                }

                switch (target)
                {
                    case JobTarget.OnlineBackup:
                        licenseLimited = GetIsLicenseLimitedForOnlineJob(naviInfo);
                        break;
                    case JobTarget.HardDisk:
                        licenseLimited = GetIsLicenseLimitedForHardDiskJob(naviInfo);
                        break;
                    case JobTarget.LocalNetworkStorage:
                        licenseLimited = GetIsLicenseLimitedForLocalNetworkStorageJob(naviInfo);
                        break;
                    case JobTarget.Optical:
                        licenseLimited = GetIsLicenseLimitedForOpticalDiskJob(naviInfo);
                        break;
                    case JobTarget.MovableDisk:
                        licenseLimited = GetIsLicenseLimitedForRemovableDiskJob(naviInfo);
                        break;
                    default:
                        licenseLimited = false;
                        break;
                }

                // A password error blocks forward only when the job is not license-limited, so a
                // limited job can still reach the upgrade view. For example, a HardDisk job with
                // Normal compression and no pro license is limited, and with the name "Docs"
                // CanGoForward stays true.
                if (PasswordErrorMessage != null && !licenseLimited)
                {
                    CanGoForward = false;
                }
                else if (BackupNameErrorMessage != null)
                {
                    CanGoForward = false;
                }
                else if (string.IsNullOrEmpty(_backupName))
                {
                    CanGoForward = false;
                }
                else
                {
                    CanGoForward = true;
                }

                return licenseLimited;
            }
        }

        /// <summary>
        /// The pro flag from DataManager.MyCloudInstance counts as a license. Without it, a
        /// Continuous schedule under the Trial variant also counts. For example, Trial with
        /// Continuous gives false, and Trial with Weekly gives true.
        /// </summary>
        private bool IsProFeatureDisabled
        {
            get
            {
                bool hasLicense = false;
                if (DataManager.MyCloudInstance.IsProFeatureEnable)
                {
                    hasLicense = true;
                }
                else
                {
                    if (SelectedScheduleType == JobScheduleType.Continuous && (Utility.GetVariantType() == Utility.VariantType.Trial || DataManager.MyCloudInstance.IsProFeatureEnable))
                    {
                        hasLicense = true;
                    }
                }

                return !hasLicense;
            }
        }

        /// <summary>
        /// For online jobs only the schedule counts, since UpdateFromBackupJobData switches
        /// compression and encryption off for them.
        /// </summary>
        private bool GetIsLicenseLimitedForOnlineJob(BackupNaviInfo naviInfo)
        {
            return IsShowUpgradeForSchedule && IsProFeatureDisabled;
        }

        /// <summary>
        /// Hard disk, network storage and removable disk targets are limited by a paid schedule or
        /// a paid option when pro features are disabled.
        /// </summary>
        private bool GetIsLicenseLimitedForHardDiskJob(BackupNaviInfo naviInfo)
        {
            return (IsShowUpgradeForSchedule
                || IsShowUpgradeForOptions)
                && IsProFeatureDisabled;
        }

        private bool GetIsLicenseLimitedForLocalNetworkStorageJob(BackupNaviInfo naviInfo)
        {
            return (IsShowUpgradeForSchedule
                || IsShowUpgradeForOptions)
                && IsProFeatureDisabled;
        }

        /// <summary>
        /// Optical jobs are limited only by options, because UpdateFromBackupJobData restricts
        /// their schedule to Manually.
        /// </summary>
        private bool GetIsLicenseLimitedForOpticalDiskJob(BackupNaviInfo naviInfo)
        {
            return IsShowUpgradeForOptions
                && IsProFeatureDisabled;
        }

        private bool GetIsLicenseLimitedForRemovableDiskJob(BackupNaviInfo naviInfo)
        {
            return (IsShowUpgradeForSchedule
                || IsShowUpgradeForOptions)
                && IsProFeatureDisabled;
        }

        public bool IsShowUpgradeForSchedule
        {
            get
            {
                // Every schedule except Manually counts as a paid feature, Continuous included.
                return (SelectedScheduleType != BIUCore.Models.JobScheduleType.Manually);
            }
        }

        public bool IsShowUpgradeForOptions
        {
            get
            {
                // Encryption, or any compression other than None, counts as a paid option.
                return IsShowUpgradeForEncryption
                    || IsShowUpgradeForCompression;
            }
        }

        public bool IsShowUpgradeForEncryption
        {
            get
            {
                if (IsEncryption)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsShowUpgradeForCompression
        {
            get
            {
                if (SelectCompressionType != BackupOptionViewModel.CompressionTypes.None)
                {
                    return true;
                }

                return false;
            }
        }

        string navigationBarMainContent = string.Empty;
        public string NavigationBarMainContent
        {
            get
            {
                return this.navigationBarMainContent;
            }
            set
            {
                this.navigationBarMainContent = value;
                RaisePropertyChanged("NavigationBarMainContent");
            }
        }

        public bool IsLoadingStatusBarData
        {
            get
            {
                return this.isLoadingStatusBarData;
            }
            set
            {
                this.isLoadingStatusBarData = value;
                RaisePropertyChanged("IsLoadingStatusBarData");
            }
        }

        // Load Data
        private void LoadData()
        {
            // The four fixed schedule items are built in display order. Manually is never a pro
            // feature, and the others follow IsEnabledProOverlayByVariant.
            ScheduleItems = new ObservableCollection<PresentationSourceItem>();
            ScheduleItems.Add(
                new PresentationSourceItem(JobScheduleType.Manually)
            {
                Title = ResourceProvider.LoadString("IDS_MANUALLY"),
                Image = (ImageSource)ResourceProvider.LoadResource("IMG_Manually_Normal"),
                ImagePressed = (ImageSource)ResourceProvider.LoadResource("IMG_Manually_Checked"),
                IsEnable = true,
                IsProFeature = false
            });
            ScheduleItems.Add(
                new PresentationSourceItem(JobScheduleType.Monthly)
            {
                Title = ResourceProvider.LoadString("IDS_JOB_TYPE_MONTHLY"),
                Image = (ImageSource)ResourceProvider.LoadResource("IMG_Monthly_Normal"),
                ImagePressed = (ImageSource)ResourceProvider.LoadResource("IMG_Monthly_Checked"),
                IsEnable = true,
                IsProFeature = IsEnabledProOverlayByVariant
            });
            ScheduleItems.Add(
                new PresentationSourceItem(JobScheduleType.Weekly)
            {
                Title = ResourceProvider.LoadString("IDS_JOB_TYPE_WEEKLY"),
                Image = (ImageSource)ResourceProvider.LoadResource("IMG_Weekly_Normal"),
                ImagePressed = (ImageSource)ResourceProvider.LoadResource("IMG_Weekly_Checked"),
                IsEnable = true,
                IsProFeature = IsEnabledProOverlayByVariant
            });
            ScheduleItems.Add(
                new PresentationSourceItem(JobScheduleType.Daily)
            {
                Title = ResourceProvider.LoadString("IDS_JOB_TYPE_DAILY"),
                Image = (ImageSource)ResourceProvider.LoadResource("IMG_Daily_Normal"),
                ImagePressed = (ImageSource)ResourceProvider.LoadResource("IMG_Daily_Checked"),
                IsEnable = true,
                IsProFeature = IsEnabledProOverlayByVariant
            });

            MonthlyTypeItems = new ObservableCollection<PresentationSourceItem>();
           
           MonthlyTypeItems.Add(new PresentationSourceItem(WeekOfMonth.First) { Title = ResourceProvider.LoadString("IDS_MONTHLY_FIRST") });
           MonthlyTypeItems.Add(new PresentationSourceItem(WeekOfMonth.Second) { Title = ResourceProvider.LoadString("IDS_MONTHLY_SECOND") });
           MonthlyTypeItems.Add(new PresentationSourceItem(WeekOfMonth.Third) { Title = ResourceProvider.LoadString("IDS_MONTHLY_THIRD") });
           MonthlyTypeItems.Add(new PresentationSourceItem(WeekOfMonth.Forth) { Title = ResourceProvider.LoadString("IDS_MONTHLY_FORTH") });
           MonthlyTypeItems.Add(new PresentationSourceItem(WeekOfMonth.Last) { Title = ResourceProvider.LoadString("IDS_MONTHLY_LAST") });
       
            WeeklyTypeItems = new ObservableCollection<PresentationSourceItem>();
            WeeklyTypeItems.Add(new PresentationSourceItem(DayOfWeek.Monday, ResourceProvider.LoadString("IDS_MONDAY")));
            WeeklyTypeItems.Add(new PresentationSourceItem(DayOfWeek.Tuesday, ResourceProvider.LoadString("IDS_TUESDAY")));
            WeeklyTypeItems.Add(new PresentationSourceItem(DayOfWeek.Wednesday, ResourceProvider.LoadString("IDS_WEDNESDAY")));
            WeeklyTypeItems.Add(new PresentationSourceItem(DayOfWeek.Thursday, ResourceProvider.LoadString("IDS_THURSDAY")));
            WeeklyTypeItems.Add(new PresentationSourceItem(DayOfWeek.Friday, ResourceProvider.LoadString("IDS_FRIDAY")));
            WeeklyTypeItems.Add(new PresentationSourceItem(DayOfWeek.Saturday, ResourceProvider.LoadString("IDS_SATURDAY")));
            WeeklyTypeItems.Add(new PresentationSourceItem(DayOfWeek.Sunday, ResourceProvider.LoadString("IDS_SUNDAY")));

            // New schedules default to today's weekday and week of the month.
            // UpdateFromBackupJobData overwrites these defaults for a saved Weekly or Monthly job.
            SelectedWeeklyType = DateTime.Now.DayOfWeek;
            SelectedMonthlyType = (WeekOfMonth)(Utility.GetWeekOfMonth(DateTime.Now) + 1);

            DayItems = new ObservableCollection<PresentationSourceItem>();
            // Adds days 1 through 31, with i < 32 as the bound.
            for (int i = 1; i < 32; i++)
            {
                DayItems.Add(new PresentationSourceItem(i, i.ToString()));
            }

            // The last-day entry, with ID -1, exists only on Vista or later. On older systems a
            // saved -1 still sets SelectDay, but no DayItems entry gets checked.
            if (Utility.IsWindowsVistaLater())
            {
                DayItems.Add(new PresentationSourceItem(-1, ResourceProvider.LoadString("IDS_LAST")));
            }

            // The initially checked compression and encryption items match the default None and
            // false selections.
            CompressionItems = new ObservableCollection<PresentationSourceItem>();
            EncryptionItems = new ObservableCollection<PresentationSourceItem>();
            CompressionItems.Add(
                new PresentationSourceItem(CompressionTypes.None)
            {
                Title = ResourceProvider.LoadString("IDS_NONE"),
                Image = ResourceProvider.LoadImageSource("IMG_CompressionNoneUnChecked"),
                ImagePressed = ResourceProvider.LoadImageSource("IMG_CompressionNoneChecked"),
                IsEnable = true,
                IsChecked = true,
                IsProFeature = false
            });
            CompressionItems.Add(
                new PresentationSourceItem(CompressionTypes.Normal)
            {
                Title = ResourceProvider.LoadString("IDS_NORMAL"),
                Image = ResourceProvider.LoadImageSource("IMG_CompressionNormalUnChecked"),
                ImagePressed = ResourceProvider.LoadImageSource("IMG_CompressionNormalChecked"),
                IsEnable = true,
                IsProFeature = IsEnabledProOverlayByVariant
            });
            CompressionItems.Add(
                new PresentationSourceItem(CompressionTypes.High)
            {
                Title = ResourceProvider.LoadString("IDS_HIGH"),
                Image = ResourceProvider.LoadImageSource("IMG_CompressionHighUnChecked"),
                ImagePressed = ResourceProvider.LoadImageSource("IMG_CompressionHighChecked"),
                IsEnable = true,
                IsProFeature = IsEnabledProOverlayByVariant
            });

            EncryptionItems.Add(
                new PresentationSourceItem(false)
            {
                Title = ResourceProvider.LoadString("IDS_NONE"),
                Image = ResourceProvider.LoadImageSource("IMG_EncryptNoneUnChecked"),
                ImagePressed = ResourceProvider.LoadImageSource("IMG_EncryptNoneChecked"),
                IsEnable = true,
                IsChecked = true,
                IsProFeature = false
            });
            EncryptionItems.Add(
                new PresentationSourceItem(true)
            {
                Title = ResourceProvider.LoadString("IDS_UPGRADE_ENCRYPTION"),
                Image = ResourceProvider.LoadImageSource("IMG_EncryptUnChecked"),
                ImagePressed = ResourceProvider.LoadImageSource("IMG_EncryptChecked"),
                IsEnable = true,
                IsProFeature = IsEnabledProOverlayByVariant
            });

            RaisePropertyChanged("IsLicenseLimited");
        }

        /// <summary>
        /// Update PresentationSourceItems after received the backup parameters
        /// </summary>
        private void UpdateFromBackupJobData()
        {
            // Expects the parameters to hold a BackupNaviInfo, which is used without a null check.
            // The schedule comes from TempJob once this page has been saved in this run, and from
            // OriginalJob otherwise.
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            IsNewJob = naviInfo.IsCreateNew;

            DateTime startTime = DateTime.MaxValue;

            // check schedule job type
            JobScheduleOption option = null;
            if (naviInfo.IsCachedOptionPage)
            {
                option = naviInfo.TempJob.JobScheduleOption;
            }
            else
            {
                option = naviInfo.OriginalJob.JobScheduleOption;
            }

            // A missing schedule, or a schedule of type None, becomes a new Manually schedule on
            // TempJob.
            if (option == null || option.ScheduleType == JobScheduleType.None)
            {
                naviInfo.TempJob.JobScheduleOption = new JobScheduleOption();
                option = naviInfo.TempJob.JobScheduleOption;
                option.ScheduleType = JobScheduleType.Manually;
            }

            BackupJob jobForUI = GetComparableJob();
            // A snapshot job cannot run continuously, so both jobs fall back to Manually, and the
            // comparable job is fetched again afterwards.
            if (jobForUI.IsSnapshotBackup && jobForUI.JobScheduleOption.ScheduleType == JobScheduleType.Continuous)
            {
                naviInfo.TempJob.JobScheduleOption.ScheduleType = JobScheduleType.Manually;
                naviInfo.OriginalJob.JobScheduleOption.ScheduleType = JobScheduleType.Manually;

                jobForUI = GetComparableJob();
            }

            // Set schedule item
            foreach (PresentationSourceItem item in ScheduleItems)
            {
                // Optical targets allow only the Manually item, and every other item is disabled.
                if (jobForUI.JobTarget == JobTarget.Optical && JobScheduleType.Manually != (JobScheduleType)item.ID)
                {
                    item.IsEnable = false;
                }
                else
                {
                    item.IsEnable = true;
                }

                item.IsChecked = ((JobScheduleType)item.ID == option.ScheduleType);
            }

            if (jobForUI.JobTarget == JobTarget.Optical)
            {
                // When the option was taken from OriginalJob, this changes that job's own schedule
                // object.
                option.ScheduleType = JobScheduleType.Manually;
            }

            switch (option.ScheduleType)
            {
                case JobScheduleType.Daily:
                    startTime = option.Daily.StartTime;
                    break;
                case JobScheduleType.Weekly:
                    startTime = option.Weekly.StartTime;
                    SelectedWeeklyType = option.Weekly.DayOfWeek;
                    foreach (PresentationSourceItem item in WeeklyTypeItems)
                    {
                        DayOfWeek day = (DayOfWeek)item.ID;
                        item.IsChecked = (day == SelectedWeeklyType);
                    }

                    break;
                case JobScheduleType.Monthly:
                    startTime = option.Monthly.StartTime;
                    if (option.Monthly.MonthlyMode == MonthlyMode.DayMode)
                    {
                        IsUseDayInMonthly = true;
                        IsUseWeekDayInMonthly = false;
                        foreach (var item in DayItems)
                        {
                            item.IsChecked = (int)item.ID == option.Monthly.NthDayOfMonth;
                        }

                        SelectDay = option.Monthly.NthDayOfMonth;
                        // NthDayOfMonth is -1 for the last day of the month, matching the extra
                        // DayItems entry.
                        if (option.Monthly.NthDayOfMonth == -1)
                        {
                            SelectDay = -1;
                        }
                    }
                    else
                    {
                        IsUseDayInMonthly = false;
                        IsUseWeekDayInMonthly = true;

                        foreach (var item in MonthlyTypeItems)
                        {
                            item.IsChecked = (WeekOfMonth)item.ID == option.Monthly.NthWeekOfMonth;
                        }

                        foreach (var item in WeeklyTypeItems)
                        {
                            item.IsChecked = (DayOfWeek)item.ID == option.Monthly.DayOfWeek;
                        }

                        SelectedMonthlyType = option.Monthly.NthWeekOfMonth;
                        SelectedWeeklyType = option.Monthly.DayOfWeek;
                    }

                    break;
                case JobScheduleType.Manually:
                    break;
                case JobScheduleType.Continuous:
                    break;
            }

            // Applied after the detail fields, so the notifications it raises see the loaded
            // values. A type with no item in ScheduleItems leaves the previous selection in place.
            SelectedScheduleType = option.ScheduleType;
            // The start time is still MaxValue for Manually and Continuous, or when a stored time
            // is out of range, so the current time is used. For example, a Manually job loaded at
            // 09:15:30 shows 09:15:30.
            if ((startTime <= DateTime.MinValue) || (startTime >= DateTime.MaxValue))
            {
                startTime = DateTime.Now;
            }
            DailyTime = new TimeSpan(startTime.Hour, startTime.Minute, startTime.Second);

            // update options
            if (IsNewJob)
            {
                // A new job that returns to this page restores its name and compression from
                // TempJob. On the first visit, the job manager supplies a unique name instead.
                if (naviInfo.IsCachedOptionPage)
                {
                    BackupName = naviInfo.TempJob.JobName;
                    // Check compress option
                    if (naviInfo.TempJob.Option.IsArchive)
                    {
                        // store and default map to None, fast and normal to Normal, and high to
                        // High. Any other level leaves the previous selection.
                        switch ((int)naviInfo.TempJob.Option.CompressLevel)
                        {
                            case (int)BIUCore.Models.CompressLevel.level_store:
                            case (int)BIUCore.Models.CompressLevel.level_default:
                                SelectCompressionType = CompressionTypes.None;
                                break;
                            case (int)BIUCore.Models.CompressLevel.level_fast:
                            case (int)BIUCore.Models.CompressLevel.level_normal:
                                SelectCompressionType = CompressionTypes.Normal;
                                break;
                            case (int)BIUCore.Models.CompressLevel.level_high:
                                SelectCompressionType = CompressionTypes.High;
                                break;
                        }
                    }
                    else
                    {
                        SelectCompressionType = CompressionTypes.None;
                    }
                }
                else
                {
                    BackupName = DataManager.UIJobManagerInstance.GetUniqueJobName(naviInfo.TempJob);
                }

                // Online backups hide the options panel and turn compression and encryption off.
                // IsEnableCompression is cleared after SelectCompressionType, because that setter
                // sets it to true for a new job.
                if (naviInfo.TempJob.JobTarget == JobTarget.OnlineBackup)
                {
                    IsShowOptions = false;
                    SelectCompressionType = CompressionTypes.None;
                    IsEnableCompression = false;
                    IsEncryption = false;
                    IsEnableEncryption = false;
                }
                else
                {
                    // Assigning the current value reruns the setter, which sets the enable flags
                    // and checked items for the restored compression.
                    SelectCompressionType = SelectCompressionType;
                } 
            }
            else
            {
                // An existing job takes its name from TempJob if this page was already saved, and
                // from OriginalJob otherwise.
                if (naviInfo.IsCachedOptionPage)
                {
                    BackupName = naviInfo.TempJob.JobName;
                }
                else
                {
                    BackupName = naviInfo.OriginalJob.JobName;
                }

                // Because _isNewJob is false here, this leaves compression and encryption both
                // disabled for an existing job.
                SelectCompressionType = CompressionTypes.None;

                if (SelectCompressionType != CompressionTypes.None)
                {
                    var compressionItem = CompressionItems.FirstOrDefault(o => (BackupOptionViewModel.CompressionTypes)o.ID == BackupOptionViewModel.CompressionTypes.None);
                    if (compressionItem != null)
                    {
                        compressionItem.IsEnable = false;
                    }
                }
            }

            // Raised unconditionally, so the view re-reads the panel choice even when
            // IsShowOptions kept its value.
            RaisePropertyChanged("IsShowOptions");
        }

        private void SaveData()
        {
            LogHelper.UILogger.Debug("BackupOptionViewModel::SaveAndStartBackup");
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            // Marks this page as cached, so UpdateFromBackupJobData and SaveAndStartBackup take
            // schedule values from TempJob.
            naviInfo.IsCachedOptionPage = true;

            // Only a new job gets compression and password written. For edits, TempJob.Option is
            // left as it is, and SaveAndStartBackup does not copy Option for edits.
            if (IsNewJob)
            {
                if (naviInfo.TempJob.Option == null)
                {
                    naviInfo.TempJob.Option = new BackupOption();
                }

                if (naviInfo.TempJob.JobScheduleOption == null)
                {
                    naviInfo.TempJob.JobScheduleOption = new JobScheduleOption();
                }

                switch (SelectCompressionType)
                {
                    case BackupOptionViewModel.CompressionTypes.None:
                        naviInfo.TempJob.Option.IsArchive = false;
                        naviInfo.TempJob.Option.CompressLevel = CompressLevel.level_default;
                        break;
                    case BackupOptionViewModel.CompressionTypes.Normal:
                        naviInfo.TempJob.Option.IsArchive = true;
                        naviInfo.TempJob.Option.CompressLevel = CompressLevel.level_normal;
                        break;
                    case BackupOptionViewModel.CompressionTypes.High:
                        naviInfo.TempJob.Option.IsArchive = true;
                        naviInfo.TempJob.Option.CompressLevel = CompressLevel.level_high;
                        break;
                }

                // The password is kept only when encryption is both enabled and chosen. Otherwise
                // both password fields on the job are cleared.
                if (IsEnableEncryption && IsEncryption)
                {
                    naviInfo.TempJob.Option.IsNeedPassword = true;
                    naviInfo.TempJob.Option.Password = Password;
                }
                else
                {
                    naviInfo.TempJob.Option.IsNeedPassword = false;
                    naviInfo.TempJob.Option.Password = string.Empty;
                }
            }
            else
            {
                if (naviInfo.TempJob.JobScheduleOption == null)
                {
                    naviInfo.TempJob.JobScheduleOption = new JobScheduleOption();
                }
            }

            naviInfo.TempJob.JobName = BackupName;
            naviInfo.TempJob.JobScheduleOption.ScheduleType = SelectedScheduleType;

            // With a time picker, the time is today's date at the chosen hour and minute, with
            // seconds zero, even if that time has passed. For example, 22:05:40 saves as today
            // 22:05:00. Without a picker, the exact current time is stored.
            DateTime now = DateTime.Now;
            if (HasTimePicker)
            {
                now = new DateTime(now.Year, now.Month, now.Day, DailyTime.Hours, DailyTime.Minutes, 0);
            }

            // Each save replaces the sub-object for the selected type with a new one. Sub-objects
            // for other schedule types are left unchanged.
            switch (SelectedScheduleType)
            {
                case JobScheduleType.Daily:
                    naviInfo.TempJob.JobScheduleOption.Daily = new ScheduleDaily();
                    naviInfo.TempJob.JobScheduleOption.Daily.StartTime = now;
                    break;
                case JobScheduleType.Weekly:
                    naviInfo.TempJob.JobScheduleOption.Weekly = new ScheduleWeekly();
                    naviInfo.TempJob.JobScheduleOption.Weekly.StartTime = now;
                    naviInfo.TempJob.JobScheduleOption.Weekly.DayOfWeek = SelectedWeeklyType;
                    break;
                case JobScheduleType.Monthly:
                    naviInfo.TempJob.JobScheduleOption.Monthly = new ScheduleMonthly();
                    naviInfo.TempJob.JobScheduleOption.Monthly.StartTime = now;
                    if (IsUseDayInMonthly)
                    {
                        naviInfo.TempJob.JobScheduleOption.Monthly.MonthlyMode = MonthlyMode.DayMode;
                        naviInfo.TempJob.JobScheduleOption.Monthly.NthDayOfMonth = SelectDay;
                    }
                    else if (IsUseWeekDayInMonthly)
                    {
                        naviInfo.TempJob.JobScheduleOption.Monthly.MonthlyMode = MonthlyMode.WeekDayMode;
                        naviInfo.TempJob.JobScheduleOption.Monthly.NthWeekOfMonth = SelectedMonthlyType;
                        naviInfo.TempJob.JobScheduleOption.Monthly.DayOfWeek = SelectedWeeklyType;
                    }

                    break;
                case JobScheduleType.Manually:
                    break;
                case JobScheduleType.Continuous:
                    break;
            }
        }

        /// <summary>
        /// save and back up
        /// </summary>
        /// <param name="backupJob">the backup job to show on the home view</param>
        private void SaveAndStartBackupAsync(BackupJob backupJob)
        {
            // The flag stays true until the background delegate finishes.
            IsStartBackup = true;

            Func<bool> startAction = () =>
                {
                    bool result = SaveAndStartBackup();
                    OutputJobInfo(result);
                    return result;
                };

            // The delegate runs the save and start on a thread-pool thread. The callback gets the
            // result through Utility.EndInvokeFunc and opens the home view with the job only when
            // the start succeeded.
            startAction.BeginInvoke(
                (ar) =>
                {
                    IsStartBackup = false;
                    if (Utility.EndInvokeFunc<bool>(ar))
                    {
                        ViewController.Instance.GotoHomeView(backupJob);
                    }
                },
                startAction);
        }

        /// <summary>
        /// Writes a debug record of the start result and, when present, the job's action and
        /// description.
        /// </summary>
        private void OutputJobInfo(bool isBackupStartSuccessful)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendFormat("Start backup result: {0}", isBackupStartSuccessful);
            sb.AppendLine();
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo != null && naviInfo.OriginalJob != null)
            {
                // Any exception while describing the job is swallowed, and whatever text was built
                // so far is still logged.
                try
                {
                    sb.AppendFormat("Action: {0}", naviInfo.IsCreateNew ? "Create new job" : "Edit existing job");
                    sb.AppendLine();
                    sb.Append(naviInfo.OriginalJob.GetInformation());
                    sb.AppendLine();
                }
                catch
                {
                }
            }

            LogHelper.UILogger.Debug(sb.ToString());
        }

        /// <summary>
        /// create or modify backup job
        /// </summary>
        private bool SaveAndStartBackup()
        {
            // A new job gets every wizard field assigned from TempJob. An edit takes sources only
            // if the source page was cached, and the schedule only if this page was cached. The
            // name is taken in both cases.
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo.IsCreateNew)
            {
                naviInfo.OriginalJob.SourceList = naviInfo.TempJob.SourceList;
                naviInfo.OriginalJob.Option = naviInfo.TempJob.Option;
                naviInfo.OriginalJob.JobScheduleOption = naviInfo.TempJob.JobScheduleOption;
                naviInfo.OriginalJob.JobTarget = naviInfo.TempJob.JobTarget;
                naviInfo.OriginalJob.TargetPath = naviInfo.TempJob.TargetPath;
                naviInfo.OriginalJob.ExtendJobTarget = naviInfo.TempJob.ExtendJobTarget;
            }
            else
            {
                if (naviInfo.IsCachedSourcePage)
                {
                    naviInfo.OriginalJob.SourceList = naviInfo.TempJob.SourceList;
                }

                if (naviInfo.IsCachedOptionPage)
                {
                    naviInfo.OriginalJob.JobScheduleOption = naviInfo.TempJob.JobScheduleOption;
                }
            }

            naviInfo.OriginalJob.JobName = naviInfo.TempJob.JobName;

            BackupJob.FillSourceFileLogicalDiskInfo(naviInfo.OriginalJob);
            bool result = false;

            var jobTypeInfo = JobUtility.JobTypeToEllemexGuideRunOperation(naviInfo.OriginalJob.Type);

            // The tracking record is built from the job type and is sent only through the
            // ForceStart callback.
            EllemexGuideTracking tracking = new EllemexGuideTracking(jobTypeInfo.Item1, jobTypeInfo.Item2, jobTypeInfo.Item3, jobTypeInfo.Item4, 0, 0, string.Empty, string.Empty);
            if (IsNewJob)
            {
                BackupJob.FillTargetPathLogicalDiskInfo(naviInfo.OriginalJob);
                LogHelper.UILogger.DebugFormat("Add Backup Job:{0}", naviInfo.OriginalJob);
                if ((DataManager.UIJobManagerInstance.AddBackupJob(naviInfo.OriginalJob) == ErrorCode.OK))
                {
                    result = true;
                }

                if (result)
                {
                    // While another job is running, the new job is handed to SetTempAbortJob
                    // instead of being force-started.
                    if (DataManager.UIJobManagerInstance.RunningJob != null)
                    {
                        DataManager.UIJobManagerInstance.SetTempAbortJob(naviInfo.OriginalJob);
                        LogHelper.UILogger.DebugFormat("SaveAndStartBackup, has Running job, set this job as SetTempAbortJob, Job:{0}", naviInfo.OriginalJob);
                    }
                    else
                    {
                        DataManager.UIJobManagerInstance.ForceStart(naviInfo.OriginalJob, () => EllemexGuideHelper.SendEllemexGuideTracking(tracking));
                    }
                }
            }
            else
            {
                // A failed update returns false, so the callback in SaveAndStartBackupAsync stays
                // on this view.
                result = DataManager.UIJobManagerInstance.UpdateJob(naviInfo.OriginalJob);
                if (result)
                {
                    if (!naviInfo.OriginalJob.IsActived)
                    {
                        DataManager.UIJobManagerInstance.ActiveJob(naviInfo.OriginalJob);
                    }

                    // After an edit the job starts right away when RunNowPlease says so: a Manually
                    // or Continuous job, or a scheduled one the user asked to run now.
                    if (RunNowPlease)
                    {
                        // force run for visual appearance
                        if (DataManager.UIJobManagerInstance.RunningJob != null)
                        {
                            DataManager.UIJobManagerInstance.SetTempAbortJob(naviInfo.OriginalJob);
                            LogHelper.UILogger.DebugFormat("SaveAndStartBackup, has Running job, set this job as SetTempAbortJob, Job:{0}", naviInfo.OriginalJob);
                        }
                        else
                        {
                            DataManager.UIJobManagerInstance.ForceStart(naviInfo.OriginalJob, () => EllemexGuideHelper.SendEllemexGuideTracking(tracking));
                        }
                    }
                }
                else
                {
                    LogHelper.UILogger.ErrorFormat("*****Edit Backup Job Failed:{0}", naviInfo.OriginalJob);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns TempJob for a new job and OriginalJob for an edit. UpdateFromBackupJobData
        /// judges the target and snapshot rules with it.
        /// </summary>
        private BackupJob GetComparableJob()
        {
            BackupJob jobForUI = null;
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo.IsCreateNew)
            {
                jobForUI = naviInfo.TempJob;
            }
            else
            {
                jobForUI = naviInfo.OriginalJob;
            }

            return jobForUI;
        }

        #region ViewInfo
        public string ViewName
        {
            get
            {
                return "BackupOptionView";
            }
        }

        /// <summary>
        /// Reads _isCreateNew, which Loaded sets before raising this property. Only a new
        /// non-online job shows the step-3 description, and every other case shows the step-2 edit
        /// text.
        /// </summary>
        public string ViewDescripton
        {
            get
            {
                BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (naviInfo == null)
                {
                    return null;
                }

                if (_isCreateNew)
                {
                    if (naviInfo.TempJob.JobTarget != JobTarget.OnlineBackup)
                    {
                        return ResourceProvider.LoadString("IDS_BACKUP_STEP3_DESC");
                    }
                    else
                    {
                        return ResourceProvider.LoadString("IDS_EDITJOB_BACKUP_STEP2_DESC");
                    }
                }
                else
                {
                    if (naviInfo.TempJob.JobTarget != JobTarget.OnlineBackup)
                    {
                        return ResourceProvider.LoadString("IDS_EDITJOB_BACKUP_STEP2_DESC");
                    }
                    else
                    {
                        return ResourceProvider.LoadString("IDS_EDITJOB_BACKUP_STEP2_DESC");
                    }
                }
            }
        }

        public ImageSource Icon
        {
            get
            {
                BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (naviInfo == null)
                {
                    return null;
                }

                // The header icon follows TempJob, so it reflects choices made in earlier wizard
                // steps.
                return JobUtility.GetHeaderIconByBackupjob(naviInfo.TempJob);
            }
        }

        public int ContextOperationLevelOne
        {
            get
            {
                return 2;
            }
        }

        public int ContextOperationLevelTwo
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// Only this level and ExtraMessage change with IsShowOptions, and the other context values
        /// are constants.
        /// </summary>
        public int ContextOperationLevelThree
        {
            get
            {
                if (IsShowOptions)
                {
                    return 5;
                }
                else
                {
                    return 4;
                }
            }
        }

        public int ContextOperationLevelFour
        {
            get
            {
                return 0; 
            }
        }

        public int ContextScreen
        {
            get
            {
                return 7;
            }
        }

        public int ContextError
        {
            get
            {
                return 0;
            }
        }

        public string ExtraMessage
        {
            get
            {
                string extraMessage = string.Empty;
                // Gives text such as "Normal;Encryption" while the options panel shows, or the
                // schedule name, such as "Weekly", otherwise.
                if (IsShowOptions)
                {
                    //// selected compress type
                    //// selected encrypt with password
                    extraMessage = SelectCompressionType.ToString();
                
                    extraMessage += ";";
                    extraMessage += IsEncryption ? "Encryption" : "None";
                }
                else
                {
                    //// selected schedule type
                    extraMessage = this.SelectedScheduleType.ToString();
                }
                return extraMessage;
            }
        }


        public string ErrorMessage
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion
        #region INavigationAware Members

        /// <summary>
        /// Returning true lets Prism reuse an existing instance of this view in the region instead
        /// of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            // Saves on every navigation away, including the one OnGoBack requests after its own
            // SaveData.
            SaveData();
        }

        public void OnNavigatedTo(Microsoft.Practices.Prism.Regions.NavigationContext navigationContext)
        {
            LogHelper.UILogger.Debug("BackupOptionViewModel get OnNavigatedTo event");
            // Loaded and every getter that reads the BackupNaviInfo depend on these parameters
            // being stored here. The journal is what OnGoBack checks for before it acts.
            ComplexParamObject = navigationContext.GetNavigationParameters();
            navigationJournal = navigationContext.NavigationService.Journal;

            CanGoBack = true;
            // Both buttons start enabled. The validation paths, above all the IsLicenseLimited
            // getter, narrow CanGoForward afterwards.
            CanGoForward = true;
        }

        #endregion
    }
}
