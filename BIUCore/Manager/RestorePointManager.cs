using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using BIUCore.Models;

namespace BIUCore.Manager
{
    /// <summary>
    /// One finished run of a plan: where its data went and what it held.
    /// </summary>
    public partial class RestorePoint
    {
        public string JobId { get; set; }

        public string JobName { get; set; }

        public DateTime Time { get; set; }

        /// <summary>
        /// The folder (copy plan) or the archive (snapshot plan) the run wrote.
        /// </summary>
        public string DataPath { get; set; }

        public int FileCount { get; set; }

        public long TotalSize { get; set; }
    }

    /// <summary>
    /// Keeps the restore points of all plans in RestorePoints.xml in the data folder.
    /// </summary>
    public partial class RestorePointManager
    {
        private const string FileName = "RestorePoints.xml";
        private readonly object sync = new object();
        private readonly string filePath;
        private List<RestorePoint> restorePoints;

        public RestorePointManager(string dataFolder)
        {
            this.filePath = Path.Combine(dataFolder, FileName);
            this.restorePoints = XmlStore.Load<List<RestorePoint>>(this.filePath) ?? new List<RestorePoint>();
        }

        public List<RestorePoint> GetRestorePoints(BackupJob job)
        {
            lock (this.sync)
            {
                return this.restorePoints.Where(p => job != null && p.JobId == job.JobId).OrderBy(p => p.Time).ToList();
            }
        }

        public void AddRestorePoint(RestorePoint restorePoint)
        {
            lock (this.sync)
            {
                this.restorePoints.Add(restorePoint);
                XmlStore.Save(this.filePath, this.restorePoints);
            }
        }

        public void DeleteAllRestorePoint(BackupJob job)
        {
            if (job == null)
            {
                return;
            }

            lock (this.sync)
            {
                if (this.restorePoints.RemoveAll(p => p.JobId == job.JobId) > 0)
                {
                    XmlStore.Save(this.filePath, this.restorePoints);
                }
            }
        }

        /// <summary>
        /// Removes the data the runner wrote for the plan: its folder in the target. What was
        /// burnt on a disc stays.
        /// </summary>
        public void DeleteBackUpData(BackupJob job)
        {
            if (job == null || string.IsNullOrEmpty(job.DataPath) || job.JobTarget == JobTarget.OpticalDisk)
            {
                return;
            }

            if (Directory.Exists(job.DataPath))
            {
                Directory.Delete(job.DataPath, true);
            }
        }
    }

    /// <summary>
    /// Reads and writes the core's plain files with XmlSerializer.
    /// </summary>
    internal static class XmlStore
    {
        public static T Load<T>(string path) where T : class
        {
            if (!File.Exists(path))
            {
                return null;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.OpenRead(path))
            {
                return serializer.Deserialize(stream) as T;
            }
        }

        public static void Save<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (FileStream stream = File.Create(path))
            {
                serializer.Serialize(stream, value);
            }
        }
    }
}
