// The licence gate of the user interface. The rules are Ellemex.License.LicenseLimitation; the licence
// server behind them is a stand-in that refuses, so every limited feature stays limited.
using System;
using System.Windows;
using BackItUp.NLogger;
using BackItUp.Theme;
using Ellemex.License;
using Utilities.Common;

namespace BackItUp.Infrastructure.EllemexAPIWrapper
{
    public class EllemexLicenseManager
    {
        private static readonly EllemexLicenseManager instance = new EllemexLicenseManager();

        public static EllemexLicenseManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Activates a limitation, telling the user when the feature stays limited. True when the
        /// feature may be used.
        /// </summary>
        public bool ActivateLicenseLimitation(LicenseLimitationId id)
        {
            return Activate(id, true);
        }

        /// <summary>
        /// Activates a limitation; the flag says whether the user is told when it stays limited.
        /// </summary>
        public bool SimpleActivateLicenseLimitation(LicenseLimitationId id, GetLimitation_Flag flag)
        {
            return Activate(id, flag == GetLimitation_Flag.GetLimitation_Flag_ShowModelMessage);
        }

        public bool IsEnabledForOnlineStorageFeature()
        {
            return LicenseLimitation.IsActivated(LicenseLimitationId.NI_OnlineService_OnlineActionsLimit);
        }

        /// <summary>
        /// The disc target is shown while its limitation is not activated: choosing it meets the
        /// activation check (SimpleActivateLicenseLimitation), which can only be reached when it is
        /// shown. No licence here hides a feature.
        /// </summary>
        public bool IsVisibilityForODDUI()
        {
            return true;
        }

        /// <summary>
        /// Online storage is shown while its limitation is not activated (IsEnabledForOnlineStorageFeature
        /// says whether it is): using it meets the activation check. No licence here hides a feature.
        /// </summary>
        public bool IsVisibilityForOnlineStorageFeature()
        {
            return true;
        }

        private bool Activate(LicenseLimitationId id, bool tellUser)
        {
            bool activated = LicenseLimitation.Activate(id);
            LogHelper.UILogger.DebugFormat("Licence limitation {0} activated: {1}", id, activated);
            if (!activated && tellUser)
            {
                Action show = () => TaskDialogHelper.ShowTaskDialog(ResourceProvider.AppTitle,
                    ResourceProvider.LoadString("IDS_LICENSE_FEATURE_LIMITED"), ResourceProvider.LoadString("IDS_OK"));
                if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
                {
                    show();
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(show);
                }
            }
            return activated;
        }
    }

    /// <summary>
    /// A failure to read the licence state for the user interface. The licence server here always
    /// answers, so nothing throws it; callers of the visibility checks still catch it.
    /// </summary>
    public class EllemexLicenseUIException : Exception
    {
    }
}
