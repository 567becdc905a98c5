namespace BIUCore.Models
{
    /// <summary>
    /// CreateNewJob builds no plan for Mobile and returns null for it.
    /// </summary>
    public enum JobType
    {
        Backup = 0,
        Sync = 1,
        Snapshot = 2,
        Mobile = 3
    }

    /// <summary>
    /// Where a plan writes its data. The files spell each kind of target several ways; each
    /// spelling stands beside the first one with the same value.
    /// </summary>
    public enum JobTarget
    {
        NONE = 0,
        NotSet = NONE,
        Null = NONE,
        Undefined = NONE,
        Unknown = NONE,

        InternalHarddisk = 1,
        INTERNALDISK = InternalHarddisk,
        Fixed = InternalHarddisk,
        FixedDrive = InternalHarddisk,
        HardDisk = InternalHarddisk,
        Local = InternalHarddisk,

        ExternalHarddisk = 2,
        ExternalDisk = ExternalHarddisk,
        Removable = ExternalHarddisk,
        RemovableDrive = ExternalHarddisk,
        MovableDisk = ExternalHarddisk,

        NAS = 3,
        NetworkDrive = NAS,
        Network = NAS,
        LocalNetworkStorage = NAS,

        OpticalDisk = 4,
        OpticalDrive = OpticalDisk,
        OpticalDevice = OpticalDisk,
        Optical = OpticalDisk,
        ODD = OpticalDisk,

        Cloud = 5,
        Online = Cloud,
        OnlineStorage = Cloud,
        OnlineBackup = Cloud,
        CloudStorage = Cloud,
        BackItUpOnlineStorage = Cloud,
        Device = Cloud,
        GoogleDrive = Cloud
    }

    /// <summary>
    /// The GoogleDrive here (2) is a different value from JobTarget.GoogleDrive, which is Cloud
    /// (5).
    /// </summary>
    public enum OnlineTarget
    {
        Unknown = 0,
        Null = Unknown,
        None = Unknown,

        OneDrive = 1,
        SkyDrive = OneDrive,
        Skydrive = OneDrive,

        GoogleDrive = 2,
        Dropbox = 3,
        Box = 4,
        Amazon = 5,
        IDrive = 6,
        Ellemex = 7
    }

    /// <summary>
    /// None is the default value; CreateNewJob sets Manually.
    /// </summary>
    public enum JobScheduleType
    {
        None = 0,
        Manually = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
        Continuous = 5
    }

    public enum CompressLevel
    {
        level_store = 0,
        level_fast = 1,
        level_normal = 2,
        level_default = 3,
        level_high = 4
    }

    public enum MonthlyMode
    {
        DayMode = 0,
        WeekDayMode = 1
    }

    /// <summary>
    /// No member is 0, so default(WeekOfMonth) names no week; ScheduleMonthly starts it at First
    /// for that reason.
    /// </summary>
    public enum WeekOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3,
        Forth = 4,
        Last = 5
    }

    /// <summary>
    /// AllFiles is 0, so a source with no filter set has AllFiles.
    /// </summary>
    public enum MediaType
    {
        AllFiles = 0
    }
}
