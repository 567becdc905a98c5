/*
 * Code-behind for the alternate backup type selection page, paired with
 * BackupTypeSelectionViewModelEX: on load it records the same page view as BackupTypeSelectionView
 * and forwards Loaded and Unloaded to its view model. Cleanup passes cleanup on to the view model
 * once and suppresses finalization; the finalizer only sets the done flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using BackItUp.Common;
using System;


namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// Interaction logic for BackupTypeSelectionViewEX.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class BackupTypeSelectionViewEX : UserControl, BackItUp.Infrastructure.Interface.ICleanup
    {
        #region Constructor
        public BackupTypeSelectionViewEX()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Held as the DataContext, so the getter returns null when that holds any other type.
        /// </summary>
        [Import]
        public BackupTypeSelectionViewModelEX ViewModel
        {
            get
            {
                return DataContext as BackupTypeSelectionViewModelEX;
            }
            set
            {
                DataContext = value;
            }
        }
        #endregion

        #region Control's Events

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the same analytics screen as BackupTypeSelectionView, so both pages are counted
            // as one screen.
            AnalyticsHelper.TrackPageView(AnalyticsHelper.Screens.BackupTaskSelection);

            if (ViewModel != null)
            {
                this.ViewModel.Loaded(sender, e);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                this.ViewModel.Unloaded(sender, e);
            }
        }

        #endregion

        #region ICleanup Interface Implement
        public void Cleanup()
        {
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        bool _alreadyDisposed;
        /// <summary>
        /// Repeated calls return at once; the view model is cleaned up only on the explicit path,
        /// not from the finalizer.
        /// </summary>
        protected virtual void Cleanup(bool isCleanup)
        {
            if (_alreadyDisposed)
            { return; }

            if (isCleanup)
            {
                if (ViewModel != null)
                {
                    ViewModel.Cleanup();
                }
            }

            _alreadyDisposed = true;
        }

        ~BackupTypeSelectionViewEX()
        {
            Cleanup(false);
        }
        #endregion
    }
}
