using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.Models;
using BackItUp.Modules.Backup.Controls;
using BIUCore.Models;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// Interaction logic for BackupTargetEXView.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BackupTargetEXView : UserControl, ICleanup
    {
        /// <summary>
        /// Set once by Cleanup(bool), so later Cleanup calls and the finalizer do nothing; the view
        /// model is cleaned at most once per view.
        /// </summary>
        bool _alreadyDisposed;

        /// <summary>
        /// MEF sets this on composition; NonShared gives each view its own instance, so the view
        /// may clean it up.
        /// </summary>
        [Import]
        public BackupTargetEXViewModel ViewModel
        {
            get
            {
                // Yields null if the DataContext was replaced by something else, in which case
                // Cleanup skips the view model.
                return this.DataContext as BackupTargetEXViewModel;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public BackupTargetEXView()
        {
            InitializeComponent();
            // The view model's Loaded and Unloaded commands run with the view's own events.
            this.Loaded += this.BackupTargetEXView_Loaded;
            this.Unloaded += this.BackupTargetEXView_Unloaded;
            // A drive picked in the drive picker reaches the view model as BackupTargetSelectedEvent.
            this.AddHandler(UserControlTargets.TargetPathEvent, new RoutedEventHandler(this.OnTargetPicked));
            this.AddHandler(UserControlTargets.TargetOpticalDeviceEvent, new RoutedEventHandler(this.OnTargetPicked));
        }

        private void BackupTargetEXView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.LoadedCommand.Execute(null);
                // The step offers online accounts through its own online tile, and the disc only
                // where its view model shows it.
                this.userControlTargets.HideItem(JobTarget.Cloud);
                this.userControlTargets.buttonOpticalDrives.Visibility = this.ViewModel.OpticalTargetVisibility;
            }
        }

        private void BackupTargetEXView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.UnloadedCommand.Execute(null);
            }
        }

        private void OnTargetPicked(object sender, RoutedEventArgs e)
        {
            UserControlTargets targets = e.OriginalSource as UserControlTargets;
            if (targets == null || this.ViewModel == null || string.IsNullOrEmpty(targets.SelectedTargetPath))
            {
                return;
            }

            this.ViewModel.EventAggregator.GetEvent<BackupTargetSelectedEvent>().Publish(new BackupTargetSelectedEventArgs
            {
                JobTarget = targets.JobTargetType,
                BackupTargetDeviceInfo = new BackupTargetDeviceInfo { RootDirectory = targets.SelectedTargetPath, IsEnabled = true }
            });
        }

        /// <summary>
        /// Cleanup all entities from this view and ViewModel that may involve with resource unmanaged.
        /// </summary>
        public void Cleanup()
        {
            // Clean up the object and request the GC not to call the finalizer.
            // Do not change this code. Put cleanup code in Cleanup(bool isCleanup) below.
            Cleanup(true);
            // After an explicit cleanup the finalizer has no work left, so it is removed from the
            // finalization queue.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup all entities from this view and ViewModel that may involve with resource unmanaged.
        /// </summary>
        /// <param name="isCleanup">If true, clean up this view and ViewModel. If false, only mark this view as cleaned up.</param>
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed) return;

            // If isCleanup equals true, clean up the ViewModel
            if (isCleanup)
            {
                // The view model may never have been imported.
                if (ViewModel != null)
                {
                    ViewModel.Cleanup();
                }
            }

            // Indicate that the instance has been cleaned up.
            _alreadyDisposed = true;
        }

        /// <summary>
        /// Finalizes an instance of the BackupTargetEXView class.
        /// Use C# destructor syntax for finalization code.
        /// </summary>
        ~BackupTargetEXView()
        {
            // Do not try to clean up the ViewModel here.
            // Utilize Cleanup(false)
            Cleanup(false);
        }
    }
}
