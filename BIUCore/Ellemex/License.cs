// The product's licence rules: a limited feature may be used only once its limitation is activated by
// the licence server. The server here is a stand-in (stubs/LicenseServer).
namespace Ellemex.License
{
    public enum LicenseLimitationId
    {
        /// <summary>Backup to optical disc (both names are this one limitation).</summary>
        BKUP_ODD_LIMITATION_ID = 1,
        Backup2Disc = BKUP_ODD_LIMITATION_ID,

        /// <summary>Actions on online storage accounts.</summary>
        NI_OnlineService_OnlineActionsLimit = 2,
    }

    public enum GetLimitation_Flag
    {
        /// <summary>Only check the limitation; nothing is shown when it is not activated.</summary>
        GetLimitation_INACTIVE_ONLY,

        /// <summary>Show a modal message when the limitation is not activated.</summary>
        GetLimitation_Flag_ShowModelMessage,
    }

    public static class LicenseLimitation
    {
        /// <summary>
        /// True when the feature under the limitation may be used: its limitation is activated
        /// already, or the licence server activates it now.
        /// </summary>
        public static bool Activate(LicenseLimitationId id)
        {
            return IsActivated(id) || LicenseServer.RequestActivation(id);
        }

        public static bool IsActivated(LicenseLimitationId id)
        {
            return LicenseServer.IsActivated(id);
        }
    }
}
