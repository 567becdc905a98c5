namespace BIUCore.Error
{
    /// <summary>
    /// Result and error codes. Success and "no error" are spelled several ways in the files;
    /// each spelling stands beside the first one with the same value.
    /// </summary>
    public enum ErrorCode
    {
        Common_None = 0,
        None = Common_None,

        Successful = 1,
        OK = Successful,
        SUCCESS = Successful,
        Succeeded = Successful,

        Common_Failed = 2,
        Common_JobNotFound = 3,
        Common_TargetNotFound = 5,
        Common_SourceNotFound = 6,
        Common_NotEnoughSpace = 7,

        mdisc_read_not_supported = 100,
        cloud_not_enough_space = 101,
        np_not_enough_space = 102
    }

    /// <summary>
    /// The last error of a plan.
    /// </summary>
    public class JobError
    {
        public ErrorCode ErrorCode { get; set; }

        public string Message { get; set; }
    }
}
