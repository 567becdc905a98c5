// Stand-in for the analytics service: page views and events are written to the log, not sent anywhere.
using BackItUp.NLogger;

namespace BackItUp.Common
{
    public static class AnalyticsHelper
    {
        public enum Screens
        {
            BackupTaskSelection,
            FileBackupSourceSelection,
            FileBackupSourceCustomizeSelection,
            FileBackupTargetSelection,
            FileBackupSchedule,
            FileBackupOptions,
        }

        public static void TrackPageView(Screens screen)
        {
            LogHelper.UILogger.InfoFormat("Analytics page view: {0}", screen);
        }

        public static void TrackEvent(string category, string action)
        {
            LogHelper.UILogger.InfoFormat("Analytics event: {0} / {1}", category, action);
        }

        public static void TrackErrorEvent(string category, string action, int errorCode)
        {
            LogHelper.UILogger.InfoFormat("Analytics error event: {0} / {1} / {2}", category, action, errorCode);
        }
    }
}
