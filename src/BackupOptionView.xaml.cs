/*
 * Hosts the backup schedule options screen. MEF injects a new view model for each view, and that
 * view model becomes the DataContext. The control passes its Loaded and Unloaded events on to the
 * view model and records a page view on load. Cleanup releases the view model only once, and the
 * finalizer only marks the view as disposed.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using BackItUp.Common;
using BackItUp.Infrastructure.Interface;

namespace BackItUp.Modules.Backup
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BackupOptionView : UserControl, ICleanup
    {
        /// <summary>
        /// The view model is kept only as the DataContext, so if the DataContext is replaced with
        /// another type, the getter returns null.
        /// </summary>
        [Import]
        public BackupOptionViewModel ViewModel
        {
            set { DataContext = value; }
            get { return DataContext as BackupOptionViewModel; }
        }

        public BackupOptionView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.FileBackupSchedule);
            if (ViewModel != null) 
                ViewModel.Loaded(sender, e);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null) 
                ViewModel.Unloaded(sender, e);
        }

        #region ICleanup

        #region Dispose

        private bool _alreadyDisposed;

        public void Cleanup()
        {
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// isCleanup is true when called from Cleanup() and false when called from the finalizer,
        /// where the view model is left alone.
        /// </summary>
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed)
                return;

            if (isCleanup)
            {
                if (ViewModel != null)
                    ViewModel.Cleanup();
            }

            _alreadyDisposed = true;
        }

        ~BackupOptionView()
        {
            Cleanup(false);
        }

        #endregion

        #endregion
    }
}
