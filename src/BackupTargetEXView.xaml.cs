using System.ComponentModel.Composition;
using System.Windows.Controls;
using BackItUp.Infrastructure.Interface;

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
