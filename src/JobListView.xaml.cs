/*
 * Code-behind for the job list, exported as one shared MEF part whose DataContext is the imported
 * JobListViewModel. It forwards the control's Loaded and Unloaded events to that view model. While
 * IsCanScroll is false, it passes mouse-wheel scrolling from the jobs list up to the enclosing
 * controls.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.Models;
using BackItUp.Infrastructure.Navigation;
using BackItUp.Infrastructure.EllemexAPIWrapper;
using Microsoft.Practices.Prism.Events;

namespace BackItUp.Modules.Backup
{
    /// <summary>
    /// JobListView.xaml 的交互逻辑
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public partial class JobListView : UserControl
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        [Import]
        public JobListViewModel ViewModel
        {
            // Reads back null when the DataContext holds anything other than a JobListViewModel.
            get { return this.DataContext as JobListViewModel; }
            set { this.DataContext = value; }
        }

        public JobListView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Loaded(sender, e);
        }


        /// <summary>
        /// Defaults to false, so wheel events are redirected unless a binding enables list
        /// scrolling.
        /// </summary>
        public static readonly DependencyProperty IsCanScrollProperty =
            DependencyProperty.Register("IsCanScroll", typeof(bool), typeof(JobListView), new UIPropertyMetadata(false));

        public bool IsCanScroll
        {
            get { return (bool)GetValue(IsCanScrollProperty); }
            set { SetValue(IsCanScrollProperty, value); }
        }

        private void JobsListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!this.IsCanScroll)
            {
                // Marking the original event handled keeps the list itself from scrolling.
                e.Handled = true;

                // The copy keeps the device, timestamp and delta. Raised on the list box, it
                // bubbles to its ancestors, so an outer scroll viewer can scroll instead.
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelEvent };
                this.backupJobsListBox.RaiseEvent(eventArg);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.Unloaded(sender, e);
        }
    }
}
