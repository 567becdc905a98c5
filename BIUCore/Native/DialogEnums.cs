namespace BIUCore.Native
{
    /// <summary>
    /// The answer to a dialog request of the job manager.
    /// </summary>
    public enum ShowDialogResult
    {
        Yes = 0,
        Cancel = 1
    }

    /// <summary>
    /// The phase of a disc backup.
    /// </summary>
    public enum ODDBackupStep
    {
        FilesCopy = 0,
        FilesCompress = 1,
        FilesBurn = 2
    }
}
