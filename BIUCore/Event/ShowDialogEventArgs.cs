using System;
using BIUCore.Error;
using BIUCore.Models;
using BIUCore.Native;

namespace BIUCore.Event
{
    /// <summary>
    /// Sync: the sender waits for the handlers and reads ResultCode. Async: it does not wait.
    /// </summary>
    public enum ActionType
    {
        Sync = 0,
        Async = 1
    }

    public enum ActionEvent
    {
        ODD_ShowWaitingForDiscWindow,
        ODD_ShowWaitingCDEndWindow,
        ODD_ShowDiscWarningWindow,
        ODD_ShowEraseWindow,
        ODD_CallBackAfterJobWillStart,
        ODD_CheckLimitation,
        Common_ShowDialog,
        Common_ShowNotEnoughSpaceDialog,
        CloseDialog,
        Common_ShowMissingBackupTargetDialog
    }

    /// <summary>
    /// A dialog request of the job manager. The handler answers through ResultCode; a request
    /// nobody answers is refused, so no limitation passes unchecked.
    /// </summary>
    public partial class ShowDialogEventArgs : EventArgs
    {
        public ShowDialogEventArgs(ActionType actionType, ActionEvent actionEvent, ActionUtility actionUtility)
        {
            this.ActionType = actionType;
            this.ActionEvent = actionEvent;
            this.ActionUtility = actionUtility;
            this.ResultCode = ShowDialogResult.Cancel;
        }

        public ActionType ActionType { get; private set; }

        public ActionEvent ActionEvent { get; private set; }

        public ShowDialogResult ResultCode { get; set; }

        public ActionUtility ActionUtility { get; private set; }
    }

    public partial class ActionMessages
    {
        public ActionMessages(string message1, string message2)
        {
            this.Message1 = message1;
            this.Message2 = message2;
        }

        public string Message1 { get; private set; }

        public string Message2 { get; private set; }
    }

    /// <summary>
    /// What a dialog request carries: the disc job and its messages for disc requests.
    /// </summary>
    public partial class ActionUtility
    {
        public ActionUtility()
        {
            this.Messages = new ActionMessages(string.Empty, null);
        }

        public BackupJob ODDJob { get; set; }

        /// <summary>
        /// The number of the disc asked for (1 for the first).
        /// </summary>
        public int ODDInsertDicsNo { get; set; }

        public ActionMessages Messages { get; set; }
    }

    /// <summary>
    /// Disc requests and the not-enough-space request; Message2 of the latter holds the bytes needed.
    /// </summary>
    public partial class ODDBackupActionUtility : ActionUtility
    {
    }

    public partial class CommonDialogActionUtility : ActionUtility
    {
        public CommonDialogActionUtility(ErrorCode errCode, Job curJob)
        {
            this.ErrCode = errCode;
            this.CurJob = curJob;
        }

        public ErrorCode ErrCode { get; private set; }

        public Job CurJob { get; private set; }
    }

    public partial class CloseDialogActionUtility : ActionUtility
    {
        public CloseDialogActionUtility(ErrorCode errCode)
        {
            this.ErrCode = errCode;
        }

        public ErrorCode ErrCode { get; private set; }
    }

    /// <summary>
    /// The plan's target folder is gone. The handler may put another folder in UserSelectedNewFolder.
    /// </summary>
    public partial class MissingBackupTargetDialogActionUtility : ActionUtility
    {
        public MissingBackupTargetDialogActionUtility(BackupJob bkSource, string targetFolder)
        {
            this.BKSource = bkSource;
            this.TargetFolder = targetFolder;
        }

        public BackupJob BKSource { get; private set; }

        public string TargetFolder { get; private set; }

        public string UserSelectedNewFolder { get; set; }
    }
}
