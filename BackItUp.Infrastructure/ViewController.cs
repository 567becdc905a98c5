using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.Navigation;
using BackItUp.NLogger;
using BIUCore.Models;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using Utilities.Common;

namespace BackItUp.Infrastructure
{
    /// <summary>
    /// Moves the main region from page to page. A page is asked for by name: AddView tells which type a name stands for
    /// (ViewNavigationContentLoader creates it through the container); a name nothing registered is logged, not shown.
    /// </summary>
    public partial class ViewController
    {
        public const string HomeViewName = "JobListView";
        public const string BackupSourcesViewName = "BackupSourcesView";
        public const string OnlineStorageSelectionViewName = "OnlineStorageSelectionView";
        public const string SyncFolderSelectViewName = "SyncFolderSelectView";
        public const string RestoreSourcesViewName = "RestoreSourcesView";
        public const string AccountUpgradeViewName = "AccountUpgradeView";
        public const string SignInViewName = "SignInView";

        /// <summary>
        /// Keys of the navigation parameters the pages of other modules are given.
        /// </summary>
        public const string ParamKeyJob = "PARAM_KEY_JOB";
        public const string ParamKeyUpgradeSettingInfo = "PARAM_KEY_UPGRADE_SETTING_INFO";
        public const string ParamKeyCanGoBack = "PARAM_KEY_CAN_GO_BACK";
        public const string ParamKeyOnlineTarget = "PARAM_KEY_ONLINE_TARGET";

        private static readonly ViewController instance = new ViewController();
        private readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();

        public static ViewController Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The view model of the page the main region shows (the page itself when it has none).
        /// </summary>
        public object CurrentView
        {
            get
            {
                var view = this.MainRegion.ActiveViews.FirstOrDefault();
                var element = view as FrameworkElement;
                return element != null && element.DataContext != null ? element.DataContext : view;
            }
        }

        private IRegion MainRegion
        {
            get { return ServiceLocator.Current.GetInstance<IRegionManager>().Regions[RegionNames.MainRegion]; }
        }

        /// <summary>
        /// Makes viewName stand for viewType; a later call for the same name replaces the type.
        /// All pages are shown in the main region.
        /// </summary>
        public void AddView(string regionName, string viewName, Type viewType)
        {
            lock (this.viewTypes)
            {
                this.viewTypes[viewName] = viewType;
            }
        }

        /// <summary>
        /// The type registered for the name, or null.
        /// </summary>
        public Type GetViewType(string viewName)
        {
            Type viewType;
            lock (this.viewTypes)
            {
                return this.viewTypes.TryGetValue(viewName, out viewType) ? viewType : null;
            }
        }

        /// <summary>
        /// Shows the plan list. This ends a wizard: its pages are cleaned up and removed, and the journal is emptied.
        /// </summary>
        public void GotoHomeView(BackupJob job = null)
        {
            this.Navigate(HomeViewName, CreateParameters(ParamKeyJob, job), result =>
            {
                if (result.Result == true)
                {
                    this.EndWizard(result.Context.NavigationService);
                }
            });
        }

        /// <summary>
        /// Starts the sources step of a plan: a new one when job is null, else the given one; a snapshot or a copy.
        /// </summary>
        public void GotoBackupSourcesView(BackupJob job, bool isSnapshot)
        {
            var naviInfo = CreateNaviInfo(job);
            naviInfo.OriginalJob.ExtendJobTarget.IsCopyBackup = !isSnapshot;
            naviInfo.TempJob.ExtendJobTarget.IsCopyBackup = !isSnapshot;
            naviInfo.TempJob.JobTarget = JobTarget.Local;
            naviInfo.TempJob.TargetPath = string.Empty;
            this.GotoBackupSourcesViewViaParameters(CreateParameters(StringConstant.PARAM_KEY_BACKUP_JOBUTILITY, naviInfo));
        }

        public void GotoBackupSourcesViewViaParameters(NavigationParameters parameters)
        {
            this.Navigate(BackupSourcesViewName, parameters);
        }

        /// <summary>
        /// Starts the choice of an online account for a plan: a new one when job is null, else the given one.
        /// </summary>
        public void GotoBackupOnlineStorageSelectionView(BackupJob job, OnlineTarget onlineTarget)
        {
            var naviInfo = CreateNaviInfo(job);
            naviInfo.TempJob.ExtendJobTarget.OnlineTarget = onlineTarget;
            this.GotoBackupOnlineStorageSelectionViewViaParameters(CreateParameters(StringConstant.PARAM_KEY_BACKUP_JOBUTILITY, naviInfo));
        }

        public void GotoBackupOnlineStorageSelectionViewViaParameters(NavigationParameters parameters)
        {
            this.Navigate(OnlineStorageSelectionViewName, parameters);
        }

        public void GotoSyncFolderSelectView(Job job = null)
        {
            this.Navigate(SyncFolderSelectViewName, CreateParameters(ParamKeyJob, job));
        }

        public void GotoRestoreSourcesView(BackupJob job)
        {
            this.Navigate(RestoreSourcesViewName, CreateParameters(ParamKeyJob, job));
        }

        /// <summary>
        /// Shows the upgrade page for the settings that need it; canGoBack tells the page it may return to the current one.
        /// </summary>
        public void GotoAccountUpgradeView(UpgradeSettingInfo upgradeSettingInfo, bool canGoBack)
        {
            var parameters = CreateParameters(ParamKeyUpgradeSettingInfo, upgradeSettingInfo);
            parameters.Add(ParamKeyCanGoBack, canGoBack);
            this.Navigate(AccountUpgradeViewName, parameters);
        }

        public void GotoSignInView(bool canGoBack, OnlineTarget onlineTarget)
        {
            var parameters = CreateParameters(ParamKeyOnlineTarget, onlineTarget);
            parameters.Add(ParamKeyCanGoBack, canGoBack);
            this.Navigate(SignInViewName, parameters);
        }

        private static NavigationParameters CreateParameters(string key, object value)
        {
            var parameters = new NavigationParameters();
            if (value != null)
            {
                parameters.Add(key, value);
            }
            return parameters;
        }

        private static BackupNaviInfo CreateNaviInfo(BackupJob job)
        {
            return new BackupNaviInfo
            {
                IsCreateNew = job == null,
                OriginalJob = job ?? Job.CreateNewJob(JobType.Backup) as BackupJob,
                TempJob = Job.CreateNewJob(JobType.Backup) as BackupJob
            };
        }

        /// <summary>
        /// Navigates the main region on the UI thread (a plan's save may end on a worker thread).
        /// </summary>
        private void Navigate(string viewName, NavigationParameters parameters, Action<NavigationResult> navigationCallback = null)
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => this.Navigate(viewName, parameters, navigationCallback)));
                return;
            }
            LogHelper.UILogger.DebugFormat("Navigate {0} to {1}", RegionNames.MainRegion, viewName);
            this.MainRegion.RequestNavigate(new Uri(viewName, UriKind.Relative), parameters, navigationCallback);
        }

        private void EndWizard(IRegionNavigationService navigationService)
        {
            var region = navigationService.Region;
            var home = region.ActiveViews.FirstOrDefault();
            foreach (var view in region.Views.Where(v => v != home))
            {
                var cleanup = view as ICleanup;
                if (cleanup != null)
                {
                    cleanup.Cleanup();
                }
                region.Remove(view);
            }
            navigationService.Journal.Clear();
            NavigationExtensions.ClearParameters();
        }
    }

    /// <summary>
    /// Finds or creates the view a navigation names: first a view of the region whose type has that name, as Prism
    /// does, then one of the type ViewController registered for the name, which it creates when there is none.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IRegionNavigationContentLoader))]
    public partial class ViewNavigationContentLoader : RegionNavigationContentLoader
    {
        protected override IEnumerable<object> GetCandidatesFromRegion(IRegion region, string candidateNavigationContract)
        {
            var viewType = ViewController.Instance.GetViewType(candidateNavigationContract);
            if (viewType == null)
            {
                return base.GetCandidatesFromRegion(region, candidateNavigationContract);
            }
            return base.GetCandidatesFromRegion(region, candidateNavigationContract).Concat(region.Views.Where(v => v.GetType() == viewType));
        }

        protected override object CreateNewRegionItem(string candidateTargetContract)
        {
            var viewType = ViewController.Instance.GetViewType(candidateTargetContract);
            if (viewType == null)
            {
                LogHelper.UILogger.ErrorFormat("No view is registered under the name {0}", candidateTargetContract);
                return null;
            }
            return ServiceLocator.Current.GetInstance(viewType);
        }
    }
}
