/*
 * Runs the backup-source step of a job wizard. The user either ticks media categories that a
 * native folder scanner searches for, or switches to a file-explorer tree and picks folders by
 * hand. Category changes call AutoScanAsync, which configures the scanner under lockCategoriesObj
 * and then runs AutoScan on a thread-pool delegate. AutoScan fills CheckedList under lockObj and
 * passes the found paths to a file-statistic counter, whose progress events are marshalled to the
 * UI dispatcher to update the summary text. The BackupNaviInfo held in ComplexParamObject, which
 * OnNavigatedTo fills, supplies the starting paths and receives the chosen sources when the user
 * goes forward. Cleanup detaches the static event handlers and disposes the explorer and the
 * counter.
 */
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.EllemexAPIWrapper;
using BackItUp.Infrastructure.Provider;
using BackItUp.NLogger;
using BackItUp.Theme;
using BIUCore.Models;
using FileExplorer;
using FileExplorer.FileStatistic;
using FileExplorer.Helper;
using FileExplorer.Model;
using FileExplorer.ViewModel;
using FolderScannerEngineLib;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using BackItUp.Infrastructure.Navigation;
using Utilities.Common;
using Utilities.Extensions;
using BackItUp.Common;
using BackItUp.Modules.Backup.Model;
using BackItUp.Infrastructure.CommonUtility;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// Backup Source ViewModel.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BackupSourcesViewModel : BackItUp.Infrastructure.ViewModelBase, IViewInfo, IEllemexGuideTracking, Microsoft.Practices.Prism.Regions.INavigationAware, ICleanup
    {
        #region Init

        /// <summary>
        /// MEF creates a separate instance for every import, because of the NonShared policy. The
        /// constructor builds the four categories, all checked with zero capacity, and creates both
        /// locks. It then subscribes to the static FileBase.ItemCheckedChanged event and to the
        /// counter's progress event. Reading FileStat here creates the counter early, so the
        /// subscription and all later Reset and Add calls share one object. The static subscription
        /// keeps this instance reachable until Cleanup removes it.
        /// </summary>
        [ImportingConstructor]
        public BackupSourcesViewModel(IEventAggregator eventAggregator)
            : base()
        {
            // This sets the display order. InitFolderScannerEngine finds each category by its
            // type, so it does not depend on this order.
            categoryInfos = new ObservableCollection<CategoryInfo>()
            {
                new CategoryInfo(){IsChecked = true, Category = CategoryInfo.CategoryType.Photo, Name = ResourceProvider.LoadString(StringConstant.IDS_PHOTOS), CheckedImage = ResourceProvider.LoadImageSource("IMG_BACKUP_PHOTOSSELECTEDL") , NormalImage = ResourceProvider.LoadImageSource("IMG_BACKUP_PHOTOSNORMAL"), HoverImage = ResourceProvider.LoadImageSource("IMG_BACKUP_PHOTOSSELECTEDL"),Capacity = 0},
                new CategoryInfo(){IsChecked = true, Category = CategoryInfo.CategoryType.Video, Name = ResourceProvider.LoadString(StringConstant.IDS_VIDEOS), CheckedImage = ResourceProvider.LoadImageSource("IMG_BACKUP_VIDEOSSELECTED") , NormalImage = ResourceProvider.LoadImageSource("IMG_BACKUP_VIDEOSNORMAL"),HoverImage = ResourceProvider.LoadImageSource("IMG_BACKUP_VIDEOSSELECTED"),Capacity = 0},
                new CategoryInfo(){IsChecked = true, Category = CategoryInfo.CategoryType.Music, Name = ResourceProvider.LoadString(StringConstant.IDS_MUSICS), CheckedImage = ResourceProvider.LoadImageSource("IMG_BACKUP_MUSICSELECTED") , NormalImage = ResourceProvider.LoadImageSource("IMG_BACKUP_MUSICNORMAL"),HoverImage = ResourceProvider.LoadImageSource("IMG_BACKUP_MUSICSELECTED"),Capacity = 0},
                new CategoryInfo(){IsChecked = true, Category = CategoryInfo.CategoryType.Document, Name = ResourceProvider.LoadString(StringConstant.IDS_DOCUMENTS), CheckedImage = ResourceProvider.LoadImageSource("IMG_BACKUP_DOCSELECTED") , NormalImage = ResourceProvider.LoadImageSource("IMG_BACKUP_DOCNORMAL"),HoverImage = ResourceProvider.LoadImageSource("IMG_BACKUP_DOCSELECTED"),Capacity = 0}
            };
            // The status text shows zero files, zero folders and a zero size until the first
            // progress event arrives.
            scaningInfo = GetCheckedItemSummary(0, 0, 0);
            navigationBarMainContent = string.Empty;
            checkedList = new List<string>();
            lockObj = new object();
            lockCategoriesObj = new object(); 

            batchSelectionState = false;

            // This check runs before either event subscription, so a failed construction leaves no
            // handler attached to the static events.
            if (eventAggregator == null)
                throw new ArgumentNullException("eventAggregator");

            EventAggregator = eventAggregator;

            BatchSelectionCommand = new DelegateCommand(OnSelectBatch, CanExcute);

            // FileBase is a type name, so this is a static event raised for check changes on any
            // file item, not only the items of this view's tree.
            FileBase.ItemCheckedChanged += FileBase_ItemCheckedChanged;

            FileStat.ScanProgressChanged += FileStat_ScanProgressChanged;
        }

        /// <summary>
        /// Toggles all categories from their current state. The state is recomputed first, so the
        /// toggle acts on the real checks and not on a stale BatchSelectionState. If all are
        /// checked, all are unchecked. If none or only some are checked, all are checked. For
        /// example, with Photo and Music checked the state is null, all four become checked, and
        /// the final CheckSelectionState sets the state to true.
        /// </summary>
        private void OnSelectBatch()
        {
            CheckSelectionState();
            if (BatchSelectionState == true)
            {
                lock (lockCategoriesObj)
                {
                    // ToList copies the collection so that List.ForEach can be used. The category
                    // objects themselves are shared with the UI.
                    CategoryInfos.ToList().ForEach(i => { i.IsChecked = false; });                    
                }             
            }
            else if (BatchSelectionState == false)
            {
                lock (lockCategoriesObj)
                {
                    CategoryInfos.ToList().ForEach(i => { i.IsChecked = true; });
                }
                    
            }
            else
            {
                lock (lockCategoriesObj)
                {
                    CategoryInfos.ForEach(i =>
                    {
                        i.IsChecked = true;
                    });
                }
            }            
            // The rescan also runs when every category has just been unchecked. In that case
            // InitFolderScannerEngine resets the capacities and statistics and returns false, and
            // AutoScanAsync clears the selection.
            AutoScanAsync();
            CheckSelectionState();
        }

        /// <summary>
        /// Maps the category checks to a three-state value: true when all are checked, false when
        /// none are, and null when they are mixed. With an empty collection both All calls return
        /// true, and the first branch gives true.
        /// </summary>
        private void CheckSelectionState()
        {
            lock (lockCategoriesObj)
            {
                bool? thirdState = null ;
                var isAllChecked = CategoryInfos.All(i => i.IsChecked);
                var isAllUnChecked = CategoryInfos.All(i => !i.IsChecked);
                if (isAllChecked)
                {
                    thirdState = true;
                }
                else if (isAllUnChecked)
                {
                    thirdState = false;
                }

                BatchSelectionState = thirdState;
            }
        }

        /// <summary>
        /// The finalizer passes false, so Cleanup only sets the disposed flag and touches no other
        /// managed object.
        /// </summary>
        ~BackupSourcesViewModel()
        {
            Cleanup(false);
        }

        /// <summary>
        /// Only the scanning flag is cleared. The summary text and progress keep their last values.
        /// </summary>
        private void Reset()
        {
            this.IsScanning = false;
        }

        /// <summary>
        /// Chooses the starting selection from the BackupNaviInfo and dereferences it without a
        /// null check. A new job that has never cached this page starts an automatic scan. A new
        /// job returning to a cached page restores the TempJob paths and opens the explorer. An
        /// edited job restores paths from TempJob if the page was cached, otherwise from
        /// OriginalJob, and always opens the explorer.
        /// </summary>
        private void LoadJobData()
        {
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            // The list is emptied before it is refilled, so the page can be returned to without
            // duplicating paths.
            CheckedList.Clear();

            if (naviInfo.IsCreateNew)
            {
                AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.FileBackupSourceSelection);
                if (naviInfo.IsCachedSourcePage)
                {
                    naviInfo.TempJob.SourceList.ForEach(item =>
                    {
                        CheckedList.Add(item.SourcePath);
                    });
                    // ManualSelectCommand switches to explorer mode and pushes CheckedList into
                    // the tree.
                    this.ManualSelectCommand.Execute(null);
                }
                else
                {
                    this.AutoScanAsync();
                }
            }
            else
            {
                if (naviInfo.IsCachedSourcePage)
                {
                    naviInfo.TempJob.SourceList.ForEach(item =>
                    {
                        CheckedList.Add(item.SourcePath);
                    });
                }
                else
                {
                    naviInfo.OriginalJob.SourceList.ForEach(item =>
                    {
                        CheckedList.Add(item.SourcePath);
                    });
                }
                this.ManualSelectCommand.Execute(null);
            }
        }
        #endregion

        #region Fields

        private const string categoryContentStringFormat = "{0} {1} | {2}";
        IRegionNavigationJournal navigationJournal;
        private ObservableCollection<CategoryInfo> categoryInfos;
        private bool isFileExplorer;
        private string scaningInfo;
        private string navigationBarMainContent;
        private bool isLoadingStatusBarData;
        private bool isScanning;
        private IList<string> checkedList;
        private double progressPercentage;
        private IPathScanner iPathScanner;
        /// <summary>
        /// The size from the latest changed progress event. OnGoForward copies it into
        /// TotalSizeToBackup.
        /// </summary>
        private long lastCalculatedSizeToBackup = 0;
        /// <summary>
        /// Captured from IsCreateNew on the first Loaded. ViewDescripton reads it.
        /// </summary>
        private bool isNewJob;
        /// <summary>
        /// Held by AutoScan for the whole scan, and by AutoScanAsync while it clears CheckedList,
        /// so the list is not cleared while a scan is filling it.
        /// </summary>
        object lockObj;
        /// <summary>
        /// Guards the category checks and the scanner configuration that is built from them.
        /// </summary>
        object lockCategoriesObj;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the region manager.
        /// </summary>
        /// <value>The region manager.</value>
        [Import]
        public IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Gets or sets the event aggregator.
        /// </summary>
        /// <value>
        /// The event aggregator.
        /// </value>
        public IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Gets the categories which can do backup.
        /// </summary>
        public ObservableCollection<CategoryInfo> CategoryInfos
        {
            get
            {
                return categoryInfos;
            }

            set
            {
                categoryInfos = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is file explorer.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is file explorer; otherwise, <c>false</c>.
        /// </value>
        public bool IsFileExplorer
        {
            get
            {
                return isFileExplorer;
            }

            // When switching into explorer mode, the setter raises a change for
            // NavigationBarMainContent. Category mode writes that field without notification, so
            // this raise brings the bound text up to date. It then reports the new context values
            // to the guide helper.
            set
            {
                SetProperty(ref isFileExplorer, value, "IsFileExplorer");

                if (value)
                {
                    this.RaisePropertyChanged("NavigationBarMainContent");

                    EllemexGuideHelper.Instance.Select(this.ContextOperationLevelOne, this.ContextOperationLevelTwo, this.ContextOperationLevelThree, this.ContextOperationLevelFour, this.ContextScreen);
                }
            }
        }

        /// <summary>
        /// Gets or sets the scaning info.
        /// </summary>
        /// <value>
        /// The scaning info.
        /// </value>
        public string ScaningInfo
        {
            get
            {
                return scaningInfo;
            }

            set
            {
                SetProperty(ref scaningInfo, value, "ScaningInfo");
            }
        }

        /// <summary>
        /// Gets or sets the navigation bar main content.
        /// </summary>
        /// <value>
        /// The navigation bar main content.
        /// </value>
        public string NavigationBarMainContent
        {
            get
            {
                return navigationBarMainContent;
            }

            set
            {
                SetProperty(ref navigationBarMainContent, value, "NavigationBarMainContent");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is loading status bar data.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is loading status bar data; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoadingStatusBarData
        {
            get
            {
                return isLoadingStatusBarData;
            }
            // GoForwardCommand returns a new command on every read. Raising its name makes
            // bindings fetch a fresh command whose CanExecute reflects the new busy state.
            set
            {
                SetProperty(ref isLoadingStatusBarData, value, "IsLoadingStatusBarData");

                this.RaisePropertyChanged("GoForwardCommand");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is scanning.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is scanning; otherwise, <c>false</c>.
        /// </value>
        public bool IsScanning
        {
            get
            {
                return isScanning;
            }
            // Raised for the same reason as in IsLoadingStatusBarData, so the forward button is
            // disabled while a scan runs.
            set
            {
                SetProperty(ref isScanning, value, "IsScanning");

                this.RaisePropertyChanged("GoForwardCommand");
            }
        }

        /// <summary>
        /// Gets the checked list.
        /// </summary>
        /// <value>
        /// The checked list.
        /// </value>
        public IList<string> CheckedList
        {
            get
            {
                return checkedList;
            }
        }

        /// <summary>
        /// Gets or sets the percentage of selected progress.
        /// </summary>
        /// <value>
        /// The progress percentage.
        /// </value>
        public double ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
            set
            {
                SetProperty(ref progressPercentage, value, "ProgressPercentage");
            }
        }

        private ILog Logger
        {
            get
            {
                return LogHelper.UILogger;
            }
        }

        FileExplorerViewModel fileExplorerViewModel;

        /// <summary>
        /// Gets the file explorer view model.
        /// </summary>
        public FileExplorerViewModel FileExplorerViewModel
        {
            // Created and loaded on first access from any caller, including AutoScanAsync,
            // AutoScan and Cleanup.
            get
            {
                if (fileExplorerViewModel == null)
                {
                    fileExplorerViewModel = new FileExplorerViewModel();
                    fileExplorerViewModel.LoadLocalExplorer();
                }

                return fileExplorerViewModel;
            }
        }

        /// <summary>
        /// Indicating the selection state of categories
        /// </summary>
        private bool? batchSelectionState = false;
        /// <summary>
        /// The setter raises a change even when the value is the same. A null value means that only
        /// some categories are checked.
        /// </summary>
        public bool? BatchSelectionState 
        {
            get
            {
                return batchSelectionState;
            }
            set
            {
                batchSelectionState = value;
                RaisePropertyChanged("BatchSelectionState");
            }
        }

        #endregion

        #region Commands

        ICommand goBackCommand;

        /// <summary>
        /// Gets the go back command.
        /// </summary>
        public ICommand GoBackCommand
        {
            get
            {
                // Cached, so every binding shares one back command.
                return goBackCommand ?? (goBackCommand = new GenericCommand
                {
                    CanExecuteCallback = (obj) => { return true; },
                    ExecuteCallback = OnGoBack
                });
            }
        }

        /// <summary>
        /// Gets the go forward command.
        /// </summary>
        public ICommand GoForwardCommand
        {
            get
            {
                // A fresh instance is built on each read. Forward is allowed only when no scan is
                // running. In category mode at least one found path is also required. In explorer
                // mode the explorer must exist and must not be checking. For example, after a scan
                // finds 3 paths and IsScanning goes false, category mode enables forward.
                return new GenericCommand
                {
                    CanExecuteCallback = (obj) =>
                    {
                        return (!IsScanning)
                            && (!IsFileExplorer ? CheckedList.Count > 0 :
                            (FileExplorerViewModel != null && FileExplorerViewModel.IsChecking != true)
                            );
                    },
                    ExecuteCallback = OnGoForward,
                };
            }
        }

        ICommand manualSelectCommand;

        /// <summary>
        /// Gets the manual select command.
        /// </summary>
        /// <value>The manual select command.</value>
        public ICommand ManualSelectCommand
        {
            get
            {
                // Cached. Executing it records the page view, switches to explorer mode and, when
                // a tree root exists, applies CheckedList to the tree.
                return manualSelectCommand ?? (manualSelectCommand = new GenericCommand
                {
                    CanExecuteCallback = (obj) => { return true; },
                    ExecuteCallback = (obj) =>
                    {
                        AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.FileBackupSourceCustomizeSelection);

                        IsFileExplorer = true;

                        if (!FileExplorerViewModel.RootFolder.IsNull())
                        {
                            // The paths are applied only when the root compares equal to false. A
                            // root that is already checked or partly checked keeps its current
                            // tree state.
                            if (FileExplorerViewModel.RootFolder.IsChecked == false)
                            {
                                FileExplorerViewModel.SetCheckedPaths(CheckedList);
                            }
                        }
                    }
                });
            }
        }

        public ICommand CheckCategoryCommand
        {
            get
            {
                // A new command on each read. The parameter must be a CategoryInfo; any other
                // value is ignored. A valid category is toggled, the batch state is recomputed and
                // a rescan starts.
                return new GenericCommand
                {
                    CanExecuteCallback = (obj) => { return true; },
                    ExecuteCallback = (obj) =>
                    {
                        CategoryInfo item = obj as CategoryInfo;
                        if (item == null)
                        {
                            return;
                        }

                        item.IsChecked = !item.IsChecked;
                        CheckSelectionState();
                        this.AutoScanAsync();
                    }
                };
            }
        }

        public ICommand BatchSelectionCommand { get; private set; }

        #endregion

        private IFileStatistic fileStat;
        /// <summary>
        /// Created on first use. Later reads return the same counter, so Reset and Add act on the
        /// object whose event the constructor subscribed to.
        /// </summary>
        private IFileStatistic FileStat
        {
            get
            {
                if (fileStat == null)
                {
                    fileStat = new FileStatistic();
                }

                return fileStat;
            }
        }
        #region INavigationAware
        /// <summary>
        /// Set at the end of the first Loaded. Later loads only republish the view and reattach the
        /// exit handler.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Fires the loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public override void Loaded(object sender, RoutedEventArgs e)
        {
            EventAggregator.GetEvent<CurrentViewUpdatedEvent>().Publish(this);

            // Unloaded removes the exit handler, so it is added again on every Loaded.
            if (Application.Current != null)
            {
                Application.Current.Exit += OnAppExit;
            } 

            if (isLoaded)
            {
                return;
            }

            // This read checks for null, but LoadJobData, called further down, dereferences the
            // same object directly.
            BackupNaviInfo naviInfo = this.ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo != null)
            {
                this.isNewJob = naviInfo.IsCreateNew;
                this.RaisePropertyChanged("ViewDescripton");
            }

            base.Loaded(sender, e);

            // PathScanner comes from a native scanning library. If creating it throws,
            // iPathScanner stays null, InitFolderScannerEngine returns false, and each automatic
            // scan only clears the selection.
            try
            {
                this.iPathScanner = new PathScanner();
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("FolderScannerEngineLib.PathScanner", ex);
            }

            // All four categories start checked, so the state here is true.
            this.CheckSelectionState();

            this.Reset();
            this.LoadJobData();
            isLoaded = true;
        }

        /// <summary>
        /// May be raised on a non-UI thread, so the work is posted to the dispatcher. If the new
        /// summary equals the current text, only a completed event has any effect, clearing the
        /// busy flag. Otherwise the busy flag, the text and the stored size are all updated. For
        /// example, an unfinished event with 12 files and 3 folders shows the busy indicator and
        /// the new summary.
        /// </summary>
        void FileStat_ScanProgressChanged(object sender, FileStatisticEventArgs e)
        {
            if (e.IsNull()) return;
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                string info = GetCheckedItemSummary(e.FileCount, e.FolderCount, e.Size);

                if (info == ScaningInfo)
                {
                    if (e.IsCompleted)
                        IsLoadingStatusBarData = !e.IsCompleted;

                    return;
                }
                IsLoadingStatusBarData = !e.IsCompleted;

                ScaningInfo = info;
                if (isFileExplorer)
                {
                    NavigationBarMainContent = ScaningInfo;
                }
                else
                {
                    // In category mode the field is written without notification. The
                    // IsFileExplorer setter raises the change later.
                    this.navigationBarMainContent = ScaningInfo;
                }
                lastCalculatedSizeToBackup = e.Size;

            }));
        }

        /// <summary>
        /// Stops any running scan. The one-second sleep spans two of AutoScan's 500 ms polls, so
        /// the background loop can see that scanning has ended before exit continues.
        /// </summary>
        private void OnAppExit(object sender, EventArgs e)
        {
            if (iPathScanner != null)
            {
                iPathScanner.StopScanning();
            }

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Fires the unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public override void Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the exit handler that Loaded attached and stops any scan, so an unloaded
            // view does not keep a scan running.
            if (Application.Current != null)
            {
                Application.Current.Exit -= OnAppExit;
            }

            base.Unloaded(sender, e);

            if (this.iPathScanner != null)
            {
                this.iPathScanner.StopScanning();
            }
        }

        /// <summary>
        /// Only property-driven changes with a definite true or false state reach
        /// UpdateFileStatisticPaths. A null state for a partly checked item is ignored.
        /// </summary>
        void FileBase_ItemCheckedChanged(object sender, ContentEventArgs<IFile> e)
        {
            if (e == null || e.Content == null)
                return;
            if (e.IsProperty)
            {
                IFile item = e.Content;
                var path = item.FullPath;
                if (item.IsChecked == true)
                {
                    UpdateFileStatisticPaths(item, true);
                }
                else if (item.IsChecked == false)
                {
                    UpdateFileStatisticPaths(item, false);
                }
            }
        }

        /// <summary>
        /// Returns true only when a scanner exists and at least one category is checked. The
        /// scanner is configured for fixed disks only (no removable, removable hard disc or network
        /// drives), with Windows libraries added and small files ignored. For example, with Photo
        /// and Video checked, bNeedScanImage and bNeedScanVideo are 1, the other two are 0, and the
        /// method returns true.
        /// </summary>
        private bool InitFolderScannerEngine()
        {
            bool iptn = false;
            if (this.iPathScanner == null)
            {
                return iptn;
            }

            lock (lockCategoriesObj)
            {
                iptn = true;

                // to avid memery leak, so destroy the object before use it.
                this.iPathScanner.StopScanning();

                _tagScanSetting scanSetting;
                scanSetting.bScanRemovableHardDisc = 0;
                scanSetting.bScanRemovable = 0;
                scanSetting.bScanNetwork = 0;
                scanSetting.bAddWindowsLibrary = 1;
                scanSetting.bIgnoreSmallFiles = 1;

                var categoryInfoDoc = CategoryInfos.FirstOrDefault(item => item.Category == CategoryInfo.CategoryType.Document);
                var categoryInfoPhoto = CategoryInfos.FirstOrDefault(item => item.Category == CategoryInfo.CategoryType.Photo);
                var categoryInfoMusic = CategoryInfos.FirstOrDefault(item => item.Category == CategoryInfo.CategoryType.Music);
                var categoryInfoVideo = CategoryInfos.FirstOrDefault(item => item.Category == CategoryInfo.CategoryType.Video);

                scanSetting.bNeedScanDocument = categoryInfoDoc != null && categoryInfoDoc.IsChecked ? 1 : 0;
                scanSetting.bNeedScanImage = categoryInfoPhoto != null && categoryInfoPhoto.IsChecked ? 1 : 0;
                scanSetting.bNeedScanMusic = categoryInfoMusic != null && categoryInfoMusic.IsChecked ? 1 : 0;
                scanSetting.bNeedScanVideo = categoryInfoVideo != null && categoryInfoVideo.IsChecked ? 1 : 0;

                // When no category is checked, every capacity and the counter are reset, and the
                // result becomes false. The scanner is still initialized below with all four flags
                // at zero.
                if ((scanSetting.bNeedScanDocument == 0)
                    && (scanSetting.bNeedScanImage == 0)
                    && (scanSetting.bNeedScanMusic == 0)
                    && (scanSetting.bNeedScanVideo == 0))
                {
                    categoryInfoDoc.Reset();
                    categoryInfoDoc.RefreshCapacity();

                    categoryInfoPhoto.Reset();
                    categoryInfoPhoto.RefreshCapacity();

                    categoryInfoMusic.Reset();
                    categoryInfoMusic.RefreshCapacity();

                    categoryInfoVideo.Reset();
                    categoryInfoVideo.RefreshCapacity();

                    this.FileStat.Reset();

                    iptn = false;
                }

                // The settings struct is passed by reference to the native initializer.
                this.iPathScanner.InitializeEX(ref scanSetting);

                // set the min files count for scanning
                this.iPathScanner.SetNumMultimediaFileThreshold(1);
            }

            return iptn;
        }

        /// <summary>
        /// With no BackupNaviInfo, the counter is disposed and the app returns home. Otherwise the
        /// current mode is stored in IsCachedSourcePage, so LoadJobData can reopen the explorer on
        /// return. A new job goes back to type selection. An edited job disposes the counter and
        /// returns home.
        /// </summary>
        private void OnGoBack(object obj)
        {
            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo == null)
            {
                this.FileStat.Dispose();
                Logger.Debug("BackupNaviInfo is NULL, go to home page");
                ViewController.Instance.GotoHomeView(null);
                return;
            }

            Uri targetView = null;
            naviInfo.IsCachedSourcePage = this.IsFileExplorer;
            if (naviInfo.IsCreateNew)
            {
                ViewController.Instance.AddView(
                    RegionNames.MainRegion,
                    "BackupTypeSelectionViewEX",
                    typeof(BackupTypeSelectionViewEX));

                targetView = new Uri(
                    "BackupTypeSelectionViewEX",
                    UriKind.Relative);
            }
            else
            {
                this.FileStat.Dispose();
                ViewController.Instance.GotoHomeView(null);
                return;
            }

            // The same parameters are passed on, so the next view receives the same
            // BackupNaviInfo.
            NavigationParameters navParam = this.ComplexParamObject;
            this.RegionManager.Regions[RegionNames.MainRegion].RequestNavigate(targetView, navParam);
        }

        /// <summary>
        /// Requires the journal that OnNavigatedTo stores. It copies the last computed size and
        /// sets IsCachedSourcePage to true, so coming back restores TempJob's sources in the
        /// explorer. TempJob.SourceList is cleared before the selection is checked. If nothing is
        /// selected, the message is shown and the list stays empty.
        /// </summary>
        private void OnGoForward(object obj)
        {
            if (navigationJournal == null)
            {
                Logger.Debug("navigationJournal is NULL");
                return;
            }

            BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
            if (naviInfo == null)
            {
                Logger.Debug("BackupNaviInfo is NULL");
                return;
            }
            naviInfo.TotalSizeToBackup = lastCalculatedSizeToBackup;
            naviInfo.IsCachedSourcePage = true;

            naviInfo.TempJob.SourceList.Clear();
            try
            {
                IEnumerable<string> checkedFolderPaths;
                if (IsFileExplorer)
                {
                    checkedFolderPaths = FileExplorerViewModel.GetCheckedPaths();
                }
                else
                {
                    checkedFolderPaths = CheckedList;
                }

                if (checkedFolderPaths.IsNullOrEmpty())
                {
                    TaskDialogHelper.ShowTaskDialog(
                       "Ellemex BackItUp",
                       ResourceProvider.LoadString("IDS_FILES_SEL_ERR"),
                       ResourceProvider.LoadString("IDS_OK"));
                    return;
                }

                // Each non-empty path becomes a source with the all-files filter. Empty strings
                // are skipped.
                foreach (string item in checkedFolderPaths)
                {
                    if (!item.IsNullOrEmpty())
                    {
                        BackupSource temp = new BackupSource();
                        temp.SourcePath = item;
                        temp.SourceFilter = MediaType.AllFiles;
                        naviInfo.TempJob.SourceList.Add(temp);
                    }
                }

                Uri targetView = null;
                // Cloud jobs go straight to options. Other targets go to target selection only
                // when creating a new job.
                if (naviInfo.TempJob.JobTarget == BIUCore.Models.JobTarget.Cloud)
                {
                    ViewController.Instance.AddView(
                        RegionNames.MainRegion,
                        "BackupOptionView",
                        typeof(BackupOptionView));

                    targetView = new Uri(
                        "BackupOptionView",
                        UriKind.Relative);
                }
                else
                {
                    if (naviInfo.IsCreateNew)
                    {
                        ViewController.Instance.AddView(
                            RegionNames.MainRegion,
                            "BackupTargetEXView",
                            typeof(BackupTargetEXView));

                        targetView = new Uri(
                            "BackupTargetEXView",
                            UriKind.Relative);
                    }
                    else
                    {
                        ViewController.Instance.AddView(
                            RegionNames.MainRegion,
                            "BackupOptionView",
                            typeof(BackupOptionView));

                        targetView = new Uri(
                            "BackupOptionView",
                            UriKind.Relative);
                    }
                }

                NavigationParameters navParam = this.ComplexParamObject;
                this.RegionManager.Regions[RegionNames.MainRegion].RequestNavigate(targetView, navParam);
            }
            catch (Exception ex)
            {
                // Any failure, including one from navigation, is only logged at debug level, and
                // the page stays where it is.
                Logger.Debug("Exception in OnGoForward", ex);
            }
        }

        /// <summary>
        /// Resets the summary text, then configures the scanner. If configuration fails, the tree
        /// root is unchecked and CheckedList is cleared. Otherwise AutoScan runs through the
        /// delegate's BeginInvoke on a thread-pool thread, and this method returns at once. The
        /// callback calls EndInvoke to complete the asynchronous call.
        /// </summary>
        private void AutoScanAsync()
        {
            ScaningInfo = GetCheckedItemSummary(0, 0, 0);
            // The field is set directly, so no change is raised here.
            navigationBarMainContent = ScaningInfo;

            if (!InitFolderScannerEngine())
            {
                if (!FileExplorerViewModel.RootFolder.IsNull())
                {
                    // uncheck all folders and files when auto scan is failed.
                    FileExplorerViewModel.RootFolder.IsChecked = false;
                }
                // A scan still running fills CheckedList under lockObj, so it is cleared under the
                // same lock; InitFolderScannerEngine has stopped that scan, which then ends soon.
                lock (lockObj)
                {
                    CheckedList.Clear();
                }
                return;
            }

            Action asyncScan = () =>
            {
                this.AutoScan();
            };

            asyncScan.BeginInvoke(ar =>
            {
                asyncScan.EndInvoke(ar);
            }, asyncScan);
        }

        /// <summary>
        /// Holds lockObj for the whole scan, so overlapping requests run one after another. It
        /// unchecks the tree root, clears the list, starts the scanner and polls it every 500 ms.
        /// It then copies the found paths into CheckedList and loads them into a freshly reset
        /// counter, which raises the progress events. IsScanning is cleared in finally on both
        /// success and failure.
        /// </summary>
        private void AutoScan()
        {
            lock (lockObj)
            {
                this.IsScanning = true;
                this.ProgressPercentage = 0;

                try
                {
                    if (!FileExplorerViewModel.RootFolder.IsNull())
                    {
                        FileExplorerViewModel.RootFolder.IsChecked = false;
                    }
                    this.CheckedList.Clear();

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();

                    this.iPathScanner.StartScanning();

                    while (this.iPathScanner.IsScanning())
                    {
                        // The raw progress value is divided by ten. For example, a raw value of
                        // 730 is shown as 73.
                        this.ProgressPercentage = this.iPathScanner.GetCurrentProgressValue() / 10;
                        Thread.Sleep(500);
                    }

                    // If the scanner returns anything other than a string array, the cast throws
                    // and the catch below handles it.
                    var quickScanResult = (string[])this.iPathScanner.GetFoundMultimediaPaths();

                    if ((quickScanResult != null) && (quickScanResult.Length > 0))
                    {
                        foreach (string item in quickScanResult)
                        {
                            this.CheckedList.Add(item);
                        }
                    }
                    this.ProgressPercentage = this.iPathScanner.GetCurrentProgressValue() / 10;

                    stopWatch.Stop();

                    this.FileStat.Reset();
                    // The counter totals the new paths, and its progress events update the summary
                    // and lastCalculatedSizeToBackup.
                    FileStat.Add(true, CheckedList.ToArray());

                    this.RaisePropertyChanged("GoForwardCommand");
                }
                catch (Exception ex)
                {
                    // Raised on failure as well, so the forward button re-evaluates against the
                    // cleared list.
                    this.RaisePropertyChanged("GoForwardCommand");

                    Logger.Debug("AutoScan failed", ex);
                }
                finally
                {
                    this.IsScanning = false;
                }
            }
        }

        /// <summary>
        /// Builds the status line from the counts and size. Each count selects a singular or plural
        /// resource. For example, 1 file and 2 folders use IDS_1_FILE and IDS_FOLDERS, followed by
        /// the size formatted by ToFileSize.
        /// </summary>
        private static string GetCheckedItemSummary(long fileCount, long folderCount, long totalSize)
        {
            return string.Format("{0} {1} | {2} {3} | {4}", fileCount, Utility.GetSingularOrPluralString(fileCount,
                    StringConstant.IDS_1_FILE, StringConstant.IDS_N_FILES), folderCount,
                Utility.GetSingularOrPluralString(folderCount, StringConstant.IDS_FOLDER, StringConstant.IDS_FOLDERS), totalSize.ToFileSize());
        }

        #endregion

        #region IViewInfo 成员

        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        public string ViewName
        {
            get { return "BackupSourcesView"; }
        }

        /// <summary>
        /// Gets the descripton of the view.
        /// </summary>
        public string ViewDescripton
        {
            // Returns null without a BackupNaviInfo. isNewJob is set during the first Loaded,
            // which then raises a change for this property, so the text is refreshed once the job
            // type is known.
            get
            {
                BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (naviInfo == null)
                {
                    return null;
                }

                // For non-cloud targets, the new-job description differs from the edit
                // description. For cloud targets, both cases use the edit description.
                if (naviInfo.TempJob.JobTarget != JobTarget.Cloud)
                {
                    if (isNewJob)
                    {
                        return ResourceProvider.LoadString(StringConstant.IDS_FILE_BACKUP_STEP1_DESC);
                    }

                    return ResourceProvider.LoadString(StringConstant.IDS_EDITJOB_FILE_BACKUP_STEP1_DESC);
                }
                else
                {
                    if (isNewJob)
                    {
                        return ResourceProvider.LoadString(StringConstant.IDS_EDITJOB_FILE_BACKUP_STEP1_DESC);
                    }

                    return ResourceProvider.LoadString(StringConstant.IDS_EDITJOB_FILE_BACKUP_STEP1_DESC);
                }
            }
        }

        /// <summary>
        /// The header icon is taken from TempJob. Without a BackupNaviInfo there is no icon.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                BackupNaviInfo naviInfo = ComplexParamObject[StringConstant.PARAM_KEY_BACKUP_JOBUTILITY] as BackupNaviInfo;
                if (naviInfo == null)
                {
                    return null;
                }

                return JobUtility.GetHeaderIconByBackupjob(naviInfo.TempJob);
            }
        }

        #endregion

        #region IEllemexGuideTracking 成员

        /// <summary>
        /// Gets the operation level one.
        /// </summary>
        /// <value>The operation level one.</value>
        public int ContextOperationLevelOne
        {
            // Fixed context values passed to the guide helper together with the level and screen
            // values below.
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Gets the operation level two.
        /// </summary>
        public int ContextOperationLevelTwo
        {
            get
            {
                return 6;
            }
        }

        /// <summary>
        /// Gets the operation level three.
        /// </summary>
        public int ContextOperationLevelThree
        {
            // Differs between explorer mode and category mode. The IsFileExplorer setter reports
            // the explorer value when that mode is entered.
            get
            {
                if (this.IsFileExplorer)
                {
                    return 2;
                }
                return 1;
            }
        }

        /// <summary>
        /// Gets the operation level four.
        /// </summary>
        public int ContextOperationLevelFour
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the screen.
        /// </summary>
        public int ContextScreen
        {
            // Selects the customized-selection screen in explorer mode, and the source-selection
            // screen otherwise.
            get
            {
                if (this.IsFileExplorer)
                {
                    return (int)ContextScreenIndex.FileBackupSourceCustomizeSelection;
                }
                return (int)ContextScreenIndex.FileBackupSourceSelection;
            }

        }

        /// <summary>
        /// Gets the error.
        /// </summary>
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
                return string.Empty;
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

        #region INavigationAware

        /// <summary>
        /// Always true, so Prism reuses this instance for any navigation to this view instead of
        /// creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Stores the parameters that every BackupNaviInfo lookup reads, and the journal that
        /// OnGoForward requires.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            this.ComplexParamObject = NavigationExtensions.GetNavigationParameters(navigationContext);
            this.navigationJournal = navigationContext.NavigationService.Journal;
        }
        #endregion

        #region ICleanup Members
        private bool _alreadyDisposed;
        /// <summary>
        /// The finalizer is suppressed after a full cleanup, because there is nothing left for it
        /// to do.
        /// </summary>
        public void Cleanup()
        {
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With true, the static event handlers are detached so this instance is no longer kept
        /// alive by them. The explorer and counter are then disposed, on the dispatcher at
        /// Background priority when an application exists and inline otherwise, with errors
        /// swallowed. With false, only the flag is set. The flag makes later calls do nothing.
        /// </summary>
        protected virtual void Cleanup(bool isCleanup)
        {
            try
            {
                if (_alreadyDisposed)
                    return;
                if (isCleanup)
                {
                    FileBase.ItemCheckedChanged -= FileBase_ItemCheckedChanged;
                    FileStat.ScanProgressChanged -= FileStat_ScanProgressChanged;
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            try
                            {
                                FileExplorerViewModel.Dispose();
                                FileStat.Dispose();
                            }
                            catch (Exception)
                            {

                            }
                        }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                    else
                    {
                        try
                        {
                            FileExplorerViewModel.Dispose();
                            FileStat.Dispose();
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                _alreadyDisposed = true;
            }
            catch (Exception ex)
            {
                Logger.Debug("cleanup failed", ex);
            }
        }
        #endregion
    }
}
