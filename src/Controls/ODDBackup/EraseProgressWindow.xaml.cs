/*
 * Shows an estimated progress display while a rewritable disc is erased. On load it reads the
 * erase choice that EraseWindow saved and gets an estimated total time in seconds. It then starts
 * a BackgroundWorker whose DoWork makes the blocking EraseRW call. A separate ticker thread
 * advances elapsed time, remaining time and percent once per second from that estimate, not from
 * the drive. When EraseRW returns, DoWork sets isEraseCompleted under lock(this). On its next tick
 * the ticker fills the bar and closes the window through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BackItUp.Theme;
using BackItUp.Theme.CustomControl;
using System.ComponentModel;
using System.Threading;
using Utilities.Common;
using BIUCore.Native;
using Utilities;
namespace BackItUp.Modules.Backup.Controls.ODDBackup
{
    /// <summary>
    /// Interaction logic for EraseProgressWindow.xaml
    /// </summary>
    public partial class EraseProgressWindow : NormalWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The estimated erase length in seconds from GetEraseTime. It is the divisor for
        /// ProgressValue and the start value for RemainingTime.
        /// </summary>
        int totalTime;
        int elapsedTime;
        int remainingTime;
        double progressValue;
        string eraseType = string.Empty;
        /// <summary>
        /// Shared between the DoWork thread, which sets it, and the ticker thread, which reads it.
        /// Both access it only inside lock(this).
        /// </summary>
        bool isEraseCompleted = false;
        EraseMode eraseMode = EraseMode.MINUTE;

        public int ElapsedTime
        {
            get { return elapsedTime; }
            set
            {
                elapsedTime = value;
                this.OnPropertyChanged("ElapsedTime");
                this.OnPropertyChanged("DisplayElapsedTime");
            }
        }
        /// <summary>
        /// Formats seconds with TimeSpan, for example 75 becomes "00:01:15".
        /// </summary>
        public string DisplayElapsedTime
        {
            get { return TimeSpan.FromSeconds(elapsedTime).ToString(); }
        }

        public int RemainingTime
        {
            get { return remainingTime; }
            set
            {
                // Clamps at zero because the ticker keeps counting if the erase outlasts the
                // estimate. For example, a total of 60 and elapsed of 65 would give -5, which is
                // stored as 0.
                if (value < 0)
                {
                    remainingTime = 0;
                }
                else
                {
                    remainingTime = value;
                }

                this.OnPropertyChanged("RemainingTime");
                this.OnPropertyChanged("DisplayRemainingTime");
            }
        }
        public string DisplayRemainingTime
        {
            get { return TimeSpan.FromSeconds(remainingTime).ToString(); }
        }

        /// <summary>
        /// A percentage of the estimate. For example, elapsed 30 of total 60 gives 50.
        /// </summary>
        public double ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                this.OnPropertyChanged("ProgressValue");
            }
        }

        public string EraseType
        {
            get { return eraseType; }
            set
            {
                eraseType = value;
                this.OnPropertyChanged("EraseType");
            }
        }
        BackgroundWorker backgroundWorker = null;
        public EraseProgressWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void NormalWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // ODD_IsFullErase is the choice stored by EraseWindow. It selects the erase, its
            // estimate and the label.
            bool isFullErase = AppSettings.Instance.GetBoolean("ODD_IsFullErase",false);
            this.eraseMode = isFullErase ? EraseMode.FULL : EraseMode.MINUTE;
            this.totalTime = ODDBackupMethods.GetEraseTime(this.eraseMode);
            this.ElapsedTime = 0;
            // Elapsed was just set to zero, so remaining starts at the full estimate.
            this.RemainingTime = this.totalTime - this.elapsedTime;
            this.EraseType = isFullErase ? ResourceProvider.LoadString("IDS_FUL_ERASE_CD") : ResourceProvider.LoadString("IDS_QUICK_ERASE_CD");
            // Drops any worker left from an earlier Loaded so that only one worker is referenced.
            // CancelAsync only sets a cancellation request.
            if (this.backgroundWorker != null)
            {
                if (this.backgroundWorker.IsBusy)
                {
                    this.backgroundWorker.CancelAsync();
                }
                this.backgroundWorker = null;
            }

            // The window itself is not blocked, because the blocking erase runs in DoWork on a
            // thread-pool thread.
            this.backgroundWorker = new BackgroundWorker();
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            this.backgroundWorker.RunWorkerAsync();

        }
        private void NormalWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.backgroundWorker != null)
            {
                if (this.backgroundWorker.IsBusy)
                {
                    this.backgroundWorker.CancelAsync();
                }
                this.backgroundWorker = null;
            }
        }
        /// <summary>
        /// Detaches both handlers from the finished worker so it no longer refers to this window's
        /// methods.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ((BackgroundWorker)sender).DoWork -= new DoWorkEventHandler(backgroundWorker_DoWork);
            ((BackgroundWorker)sender).RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
        }
        /// <summary>
        /// Starts the ticker thread, then blocks in EraseRW until the erase returns, and only then
        /// raises the completion flag.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread thread = new Thread(delegate()
            {
                while (true)
                {
                    // The sleep comes before the update, so the first tick shows one second
                    // elapsed.
                    Thread.Sleep(1000);
                    // These setters run on the ticker thread. WPF bindings pass scalar
                    // property-change notifications on to the UI thread.
                    this.ElapsedTime++;
                    this.RemainingTime = this.totalTime - this.elapsedTime;
                    this.ProgressValue = ((double)this.elapsedTime / (double)this.totalTime) * 100;

                    // The lock makes the ticker see the flag that DoWork sets after EraseRW
                    // returns. Completion is noticed up to a second late.
                    lock (this)
                    {
                        if (this.isEraseCompleted)
                        {
                            //fill the progress bar with full value
                            this.RemainingTime = 0;
                            this.ProgressValue = 100;
                            // Close has to run on the UI thread, so it is queued on the
                            // dispatcher. The break then ends the ticker thread.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { this.Close(); }));
                            break;
                        }
                    }
                }

            });

            thread.Start();
            // Blocks this worker thread for the whole erase, using the mode chosen in
            // NormalWindow_Loaded.
            ODDBackupMethods.EraseRW(this.eraseMode);
            lock (this)
            {
                this.isEraseCompleted = true;
            }

        }
        public new event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local so a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChangedHandler = PropertyChanged;
            if (propertyChangedHandler != null)
            {
                propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
