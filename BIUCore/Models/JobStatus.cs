using System;
using System.ComponentModel;
using BIUCore.Error;
using BIUCore.Native;

namespace BIUCore.Models
{
    /// <summary>
    /// What a plan shows on screen.
    /// </summary>
    public enum JobUIState
    {
        Idle = 0,
        Running = 1,
        Stopping = 2,
        Failed = 3,
        Deactived = 4
    }

    /// <summary>
    /// The live state of a plan. The runner sets it while it works; each change raises PropertyChanged
    /// with the property's name.
    /// </summary>
    public partial class JobStatus : INotifyPropertyChanged
    {
        /// <summary>
        /// RefreshState reads IsActived and Error from the plan. With a null plan the state is
        /// always Idle, Running or Stopping.
        /// </summary>
        private readonly Job job;
        private int progress;
        private int totalCount;
        private int finishedCount;
        private long totalSize;
        private long remainingSize;
        private double remainingTime;
        private bool isRunning;
        private bool isStopping;
        private JobUIState uiState;
        private ODDBackupStep oddBackupStep;
        private string burningPhase;
        private int burningPhaseProgress;

        public JobStatus(Job job)
        {
            this.job = job;
            // The text fields start empty, not null, so the UI can show them before a run.
            this.LastEstimatedTimeOnUI = string.Empty;
            this.burningPhase = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return this.progress; }
            set { this.Set(ref this.progress, value, "Progress"); }
        }

        public int TotalCount
        {
            get { return this.totalCount; }
            set { this.Set(ref this.totalCount, value, "TotalCount"); }
        }

        public int FinishedCount
        {
            get { return this.finishedCount; }
            set { this.Set(ref this.finishedCount, value, "FinishedCount"); }
        }

        public long TotalSize
        {
            get { return this.totalSize; }
            set { this.Set(ref this.totalSize, value, "TotalSize"); }
        }

        public long RemainingSize
        {
            get { return this.remainingSize; }
            set { this.Set(ref this.remainingSize, value, "RemainingSize"); }
        }

        /// <summary>
        /// Estimated seconds left.
        /// </summary>
        public double RemainingTime
        {
            get { return this.remainingTime; }
            set { this.Set(ref this.remainingTime, value, "RemainingTime"); }
        }

        /// <summary>
        /// There is no setter. After changing IsActived or Error on the plan, call RefreshState or
        /// the shown state stays old.
        /// </summary>
        public JobUIState UIState
        {
            get { return this.uiState; }
        }

        /// <summary>
        /// True from the start of a run until it has ended.
        /// </summary>
        public bool IsRunning
        {
            get { return this.isRunning; }
            // It refreshes on every set, even with an unchanged value. It is internal, so only
            // this assembly and BIUCore.Tests set it.
            internal set
            {
                this.isRunning = value;
                this.RefreshState();
            }
        }

        /// <summary>
        /// True while a stop was asked for and the run has not ended yet.
        /// </summary>
        public bool IsStopping
        {
            get { return this.isStopping; }
            internal set
            {
                this.isStopping = value;
                this.RefreshState();
            }
        }

        public ODDBackupStep ODDBackupStep
        {
            get { return this.oddBackupStep; }
            set { this.Set(ref this.oddBackupStep, value, "ODDBackupStep"); }
        }

        public string BurningPhase
        {
            get { return this.burningPhase; }
            set { this.Set(ref this.burningPhase, value, "BurningPhase"); }
        }

        public int BurningPhaseProgress
        {
            get { return this.burningPhaseProgress; }
            set { this.Set(ref this.burningPhaseProgress, value, "BurningPhaseProgress"); }
        }

        /// <summary>
        /// Cache of the remaining-time text the list shows, kept by the UI.
        /// </summary>
        public DateTime LastEstimatedUpdateTime { get; set; }

        public string LastEstimatedTimeOnUI { get; set; }

        /// <summary>
        /// Works out UIState again from the plan and raises UIState, so listeners redraw.
        /// </summary>
        public void RefreshState()
        {
            JobUIState state;
            // The order is the priority. While a stop is under way both flags are true, so
            // Stopping must be checked before Running. Deactived wins over an old error.
            if (this.isStopping)
            {
                state = JobUIState.Stopping;
            }
            else if (this.isRunning)
            {
                state = JobUIState.Running;
            }
            else if (this.job != null && !this.job.IsActived)
            {
                state = JobUIState.Deactived;
            }
            else if (this.job != null && this.job.Error != null && this.job.Error.ErrorCode != ErrorCode.Common_None)
            {
                state = JobUIState.Failed;
            }
            else
            {
                state = JobUIState.Idle;
            }

            this.uiState = state;
            // Raised on every call, even when the state has not changed, unlike Set.
            this.OnPropertyChanged("UIState");
        }

        /// <summary>
        /// Zeroes only the counters. The running flags, ODDBackupStep and the burning fields keep
        /// their values. Each property raises only if it was not 0 already.
        /// </summary>
        internal void Reset()
        {
            this.TotalCount = 0;
            this.FinishedCount = 0;
            this.TotalSize = 0;
            this.RemainingSize = 0;
            this.RemainingTime = 0;
            this.Progress = 0;
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            // Static Equals also handles null strings. An unchanged value raises nothing, which
            // saves redraws.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so a listener removing itself between the check and the
            // call cannot make it null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                // Listeners run on whatever thread set the property.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
