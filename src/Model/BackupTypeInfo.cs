/*
 * Data holder for one backup type choice: its JobTask.JobTaskType, three image states and a
 * display name. Only the type is given at construction; the other properties are set afterwards
 * and raise no change notifications.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.ViewModel;

namespace BackItUp.Modules.Backup.Model
{
    public class BackupTypeInfo
    {
        public JobTask.JobTaskType Type
        {
            get;
            set;
        }

        public ImageSource Image
        {
            get;
            set;
        }

        public ImageSource ImageOver
        {
            get;
            set;
        }

        public ImageSource ImageHover
        {
            get;
            set;
        }

        public String Name
        {
            get;
            set;
        }

        public BackupTypeInfo(JobTask.JobTaskType type)
        {
            Type = type;
        }
    }
}
