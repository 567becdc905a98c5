// Stand-in for the application's account upgrade (purchase) page: no purchase can be made here, so it answers unpaid.
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.Navigation;
using Microsoft.Practices.Prism.Regions;

namespace BackItUp.Example
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AccountUpgradeView : UserControl, INavigationAware
    {
        private readonly TextBlock message = new TextBlock { Margin = new Thickness(24), TextWrapping = TextWrapping.Wrap };
        private IRegionNavigationJournal journal;
        private bool canGoBack;

        public AccountUpgradeView()
        {
            var back = new Button { Content = "Back", Margin = new Thickness(24), HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(16, 4, 16, 4) };
            back.Click += (sender, e) => this.GoBack();
            var panel = new StackPanel();
            panel.Children.Add(this.message);
            panel.Children.Add(back);
            this.Content = panel;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext.GetNavigationParameters();
            var info = parameters[ViewController.ParamKeyUpgradeSettingInfo] as UpgradeSettingInfo;
            this.canGoBack = parameters[ViewController.ParamKeyCanGoBack] as bool? == true;
            this.journal = navigationContext.NavigationService.Journal;
            this.message.Text = string.Format(
                "The upgrade was not bought, so the paid features stay locked ({0}, target {1}).",
                info == null ? string.Empty : info.EventName,
                info == null ? string.Empty : info.Target.ToString());
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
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
