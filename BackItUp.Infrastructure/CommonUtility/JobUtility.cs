using System;
using System.Windows.Media;
using BackItUp.Infrastructure.EllemexAPIWrapper;
using BIUCore;
using BIUCore.Models;
using Utilities.Common;

namespace BackItUp.Infrastructure.CommonUtility
{
    public static partial class JobUtility
    {
        /// <summary>
        /// Runs the plan now, or after the running plan when one is running (ForceStart queues it).
        /// </summary>
        public static void StartOneJobCommand(BackupJob job)
        {
            if (job == null)
            {
                return;
            }

            var operation = JobTypeToEllemexGuideRunOperation(job.Type);
            var tracking = new Models.EllemexGuideTracking(operation.Item1, operation.Item2, operation.Item3, operation.Item4, 0, 0, string.Empty, string.Empty);
            DataManager.UIJobManagerInstance.ForceStart(job, () => EllemexGuideHelper.SendEllemexGuideTracking(tracking));
        }

        /// <summary>
        /// The guide tracking levels of running a plan of this type.
        /// </summary>
        public static Tuple<int, int, int, int> JobTypeToEllemexGuideRunOperation(JobType type)
        {
            return Tuple.Create((int)ContextConstant.OperationLevelOne.RunJob, JobTypeToOperationLevelTwo(type), (int)ContextConstant.OperationLevelThree.None, (int)ContextConstant.OperationLevelFour.None);
        }

        /// <summary>
        /// The guide tracking levels of cancelling a run of a plan of this type.
        /// </summary>
        public static Tuple<int, int, int, int> JobTypeToEllemexGuideCancelOperation(JobType type)
        {
            return Tuple.Create((int)ContextConstant.OperationLevelOne.CancelJob, JobTypeToOperationLevelTwo(type), (int)ContextConstant.OperationLevelThree.None, (int)ContextConstant.OperationLevelFour.None);
        }

        /// <summary>
        /// The header icon of the wizard: cloud, snapshot or copy.
        /// </summary>
        public static ImageSource GetHeaderIconByBackupjob(BackupJob job)
        {
            if (job == null)
            {
                return null;
            }

            if (job.JobTarget == JobTarget.Cloud)
            {
                return ResourceProvider.LoadImageSource("IMG_CloudDefault");
            }

            return ResourceProvider.LoadImageSource(job.IsSnapshotBackup ? "IMG_BACKUP_SNAPSHOT_NORMAL" : "IMG_BACKUP_COPY_NORMAL");
        }

        private static int JobTypeToOperationLevelTwo(JobType type)
        {
            switch (type)
            {
                case JobType.Backup:
                    return (int)ContextConstant.OperationLevelTwo.LocalCopy;
                case JobType.Snapshot:
                    return (int)ContextConstant.OperationLevelTwo.LocalSnapshot;
                case JobType.Sync:
                    return (int)ContextConstant.OperationLevelTwo.Sync;
                default:
                    return (int)ContextConstant.OperationLevelTwo.None;
            }
        }
    }

    public static partial class ApplicationUtility
    {
        /// <summary>
        /// The text followed by the error's number, e.g. "The disc is not supported. (100)".
        /// </summary>
        public static string ComposeErrorStringWithCode(BIUCore.Error.ErrorCode errorCode, string description)
        {
            return string.Format("{0} ({1})", description, (int)errorCode);
        }
    }
}
