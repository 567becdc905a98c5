namespace Utilities.Common
{
    public static class StringConstant
    {
        /// <summary>
        /// Key of the plan being edited (a BackupNaviInfo) in the navigation parameters of the wizard.
        /// </summary>
        public const string PARAM_KEY_BACKUP_JOBUTILITY = "PARAM_KEY_BACKUP_JOBUTILITY";

        // Keys of the resource table (ResourceProvider).
        public const string IDS_1_FILE = "IDS_1_FILE";
        public const string IDS_N_FILES = "IDS_N_FILES";
        public const string IDS_FOLDER = "IDS_FOLDER";
        public const string IDS_FOLDERS = "IDS_FOLDERS";
        public const string IDS_PHOTOS = "IDS_PHOTOS";
        public const string IDS_VIDEOS = "IDS_VIDEOS";
        public const string IDS_MUSICS = "IDS_MUSICS";
        public const string IDS_DOCUMENTS = "IDS_DOCUMENTS";
        public const string IDS_FILE_BACKUP_STEP1_DESC = "IDS_FILE_BACKUP_STEP1_DESC";
        public const string IDS_EDITJOB_FILE_BACKUP_STEP1_DESC = "IDS_EDITJOB_FILE_BACKUP_STEP1_DESC";
    }
}
