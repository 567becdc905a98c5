using BIUCore.Error;
using BIUCore.Event;

namespace BIUCore.Models
{
    public partial class BackupJob
    {
        /// <summary>
        /// True while a run of this plan is under way (not while it only waits its turn).
        /// </summary>
        public bool GetIsJobRealRunning()
        {
            return this.JobStatus.IsRunning;
        }

        /// <summary>
        /// For the errors that have their own dialog (disc not supported, cloud or plan limits)
        /// asks the manager's listeners to show it and returns true; false for any other error.
        /// </summary>
        public bool HandleSpecialError()
        {
            if (this.Error == null)
            {
                return false;
            }

            switch (this.Error.ErrorCode)
            {
                case ErrorCode.mdisc_read_not_supported:
                case ErrorCode.cloud_not_enough_space:
                case ErrorCode.np_not_enough_space:
                    DataManager.UIJobManagerInstance.RaiseShowDialog(new ShowDialogEventArgs(ActionType.Async, ActionEvent.Common_ShowDialog, new CommonDialogActionUtility(this.Error.ErrorCode, this)));
                    return true;
                default:
                    return false;
            }
        }
    }
}
