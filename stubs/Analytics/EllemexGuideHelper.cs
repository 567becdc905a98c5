// Stand-in for the guide tracking service: each tracked context is written to the log, not sent anywhere.
using BackItUp.Infrastructure.Interface;
using BackItUp.NLogger;

namespace BackItUp.Infrastructure.EllemexAPIWrapper
{
    public class EllemexGuideHelper
    {
        private static readonly EllemexGuideHelper instance = new EllemexGuideHelper();

        public static EllemexGuideHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Sends the context of a screen; a null one (no tracked screen) sends nothing.
        /// </summary>
        public static void SendEllemexGuideTracking(IEllemexGuideTracking tracking)
        {
            if (tracking == null)
            {
                return;
            }

            Instance.Select(tracking.ContextOperationLevelOne, tracking.ContextOperationLevelTwo, tracking.ContextOperationLevelThree,
                tracking.ContextOperationLevelFour, tracking.ContextScreen, tracking.ContextError, tracking.ExtraMessage, tracking.ErrorMessage);
        }

        public void Select(int levelOne, int levelTwo, int levelThree, int levelFour, int screen, int error = 0, string extraMessage = null, string errorMessage = null)
        {
            LogHelper.UILogger.InfoFormat("Guide tracking: operation {0}.{1}.{2}.{3}, screen {4}, error {5}, extra \"{6}\", message \"{7}\"",
                levelOne, levelTwo, levelThree, levelFour, screen, error, extraMessage, errorMessage);
        }
    }
}
