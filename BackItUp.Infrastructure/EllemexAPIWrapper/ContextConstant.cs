namespace BackItUp.Infrastructure.EllemexAPIWrapper
{
    /// <summary>
    /// Values of the guide tracking context (IEllemexGuideTracking) of the backup type selection.
    /// </summary>
    public static class ContextConstant
    {
        public enum OperationLevelOne
        {
            BackupType = 2,
            RunJob = 3,
            CancelJob = 4,
        }

        public enum OperationLevelTwo
        {
            None = 0,
            LocalCopy,
            LocalSnapshot,
            Sync,
            LocalCopyToCloud,
        }

        public enum OperationLevelThree
        {
            None = 0,
        }

        public enum OperationLevelFour
        {
            None = 0,
        }

        public enum Screen
        {
            GUI = 0,
        }

        public enum Error
        {
            None = 0,
        }
    }

    /// <summary>
    /// Screen numbers of the guide tracking context of the sources step.
    /// </summary>
    public enum ContextScreenIndex
    {
        FileBackupSourceSelection = 3,
        FileBackupSourceCustomizeSelection = 4,
    }
}
