// Stand-in for the pages of the application's other modules (restore, sync, sign-in): it shows the page asked for and what it was handed; no restore or sync logic.
using System.ComponentModel.Composition;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Navigation;
using BIUCore;
using BIUCore.Models;
using Microsoft.Practices.Prism.Regions;

namespace BackItUp.Example
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OtherModulePageView : UserControl, INavigationAware
    {
        private readonly TextBlock message = new TextBlock { Margin = new Thickness(24), TextWrapping = TextWrapping.Wrap };
        private IRegionNavigationJournal journal;
        private bool canGoBack;

        public OtherModulePageView()
        {
            var back = new Button { Content = "Back", Margin = new Thickness(24), HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(16, 4, 16, 4) };
            back.Click += (sender, e) => this.GoBack();
            var panel = new StackPanel();
            panel.Children.Add(this.message);
            panel.Children.Add(back);
            this.Content = panel;
        }

        /// <summary>
        /// Any page it stands for fits: OnNavigatedTo shows the new one in full.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext.GetNavigationParameters();
            // Back returns to the page before unless the caller said it may not.
            this.canGoBack = parameters[ViewController.ParamKeyCanGoBack] as bool? != false;
            this.journal = navigationContext.NavigationService.Journal;
            this.message.Text = this.Describe(navigationContext.Uri.OriginalString.Split('?')[0], parameters);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The text the page shows: the page asked for and what it was handed.
        /// </summary>
        protected virtual string Describe(string viewName, NavigationParameters parameters)
        {
            var job = parameters[ViewController.ParamKeyJob] as Job;
            var text = new StringBuilder();
            text.AppendFormat("The page {0} belongs to another module of the application and is not part of this start.", viewName).AppendLine();
            text.AppendFormat("Plan: {0}", job == null ? "none" : job.JobName).AppendLine();
            if (viewName == ViewController.RestoreSourcesViewName)
            {
                var restorePoints = DataManager.RestorePointManager.GetRestorePoints(job as BackupJob);
                text.AppendFormat("Restore points: {0}", restorePoints.Count).AppendLine();
                foreach (var restorePoint in restorePoints)
                {
                    text.AppendFormat("{0}  {1} files  {2}", restorePoint.Time, restorePoint.FileCount, restorePoint.DataPath).AppendLine();
                }
            }
            else if (viewName == ViewController.SignInViewName)
            {
                text.AppendFormat("Online target: {0}", parameters[ViewController.ParamKeyOnlineTarget]).AppendLine();
            }
            return text.ToString();
        }

        private void GoBack()
        {
            if (this.canGoBack && this.journal != null && this.journal.CanGoBack)
            {
                this.journal.GoBack();
            }
            else
            {
                ViewController.Instance.GotoHomeView();
            }
        }
    }
}
