// Stand-in for the application's account upgrade (purchase) page: no purchase can be made here, so it answers unpaid.
using System.ComponentModel.Composition;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.Navigation;

namespace BackItUp.Example
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AccountUpgradeView : OtherModulePageView
    {
        protected override string Describe(string viewName, NavigationParameters parameters)
        {
            var info = parameters[ViewController.ParamKeyUpgradeSettingInfo] as UpgradeSettingInfo;
            return string.Format(
                "The upgrade was not bought, so the paid features stay locked ({0}, target {1}).",
                info == null ? string.Empty : info.EventName,
                info == null ? string.Empty : info.Target.ToString());
        }
    }
}
