/*
 * Hosts the backup sources screen. MEF injects a non-shared view model, which becomes the
 * DataContext, and the control passes its Loaded and Unloaded events on to it. Cleanup releases
 * the view model at most once and suppresses finalization, so the finalizer path runs only if
 * Cleanup was never called.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using BackItUp.Infrastructure.Interface;

namespace BackItUp.Modules.Backup
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BackupSourcesView : UserControl, ICleanup
    {
        /// <summary>
        /// Reads back through the DataContext, so the null checks below cover a missing or replaced
        /// context.
        /// </summary>
        [Import]
        public BackupSourcesViewModel ViewModel
        {
            set { DataContext = value; }
            get { return DataContext as BackupSourcesViewModel; }
        }

        public BackupSourcesView()
        {
            InitializeComponent();
        }       
             
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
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

        protected virtual void Cleanup(bool isCleanup)
        {
            // This guard makes repeated Cleanup calls do nothing.
            if (_alreadyDisposed)
                return;

            if (isCleanup)
            {
                if (ViewModel != null)
                      ViewModel.Cleanup();
            }

            _alreadyDisposed = true;
        }

        ~BackupSourcesView()
        {
            Cleanup(false);
        }

        #endregion

        #endregion
    }
}
