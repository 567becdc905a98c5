/*
 * Code-behind for a WPF sign-in view that hosts an embedded Windows Forms web browser through an
 * overlay and hands its lifecycle to the view model. On load it subscribes to the shell-content
 * event on the UI thread and forwards Loaded to the view model; on unload it unsubscribes and
 * forwards Unloaded. Browser events are marshalled onto the WPF dispatcher, where they resize the
 * overlay and record the wanted visibility in a cached UIStatus guarded by a lock on the view.
 * Clicking the grid cancels the login, hides and stops the browser, and plays a closing
 * storyboard. Cleanup follows the dispose pattern and runs its work once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Linq;
using Microsoft.Practices.Prism.Events;
using System.ComponentModel.Composition;
using BackItUp.Theme.Events;
using BackItUp.Theme.Models;
using BackItUp.Theme.CustomControl.WebBrowser;
using System.Windows.Controls;
using Utilities.WindowsAPI;
using BackItUp.Modules.Backup.Event;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.CommonUtility;
using BackItUp.NLogger;
using BackItUp.Infrastructure;

namespace BackItUp.Modules.Backup
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class OnlineStorageSelectionView : UserControl, ICleanup
    {
        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public OnlineStorageSelectionViewModel ViewModel
        {
            // The "as" cast yields null when DataContext holds anything else, which is why callers
            // null-check ViewModel; the MEF-imported setter stores the view model as DataContext
            // so XAML bindings resolve against it.
            get { return this.DataContext as OnlineStorageSelectionViewModel; }
            set { this.DataContext = value; }
        }

        #region Field
        WebBrowserOverlay wbo;
        private bool _alreadyDisposed;
        /// <summary>
        /// Starts as browser collapsed, waiting mask visible and not custom-opened, from the
        /// UIStatus constructor, until a browser event or closing the region overwrites it.
        /// </summary>
        private UIStatus cachedUIStatus = new UIStatus();
        #endregion

        #region Storyboard
        /// <summary>
        /// Both storyboards stay null unless assigned, so every use checks for null first.
        /// </summary>
        private Storyboard CloseLoginStoryboard;
        private Storyboard SourceChangedStoryboard;
        #endregion

        #region Constructor
        public OnlineStorageSelectionView()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Event Handles
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (EventAggregator != null)
                {
                    // ThreadOption.UIThread makes Prism deliver the event on the dispatcher
                    // thread. Subscribing here and unsubscribing in Unloaded keeps the
                    // subscriptions balanced when the control leaves and re-enters the visual
                    // tree.
                    EventAggregator.GetEvent<ShellContentChangedEvent>().Subscribe(OnShellContentChanged, ThreadOption.UIThread);
                }
                if (ViewModel != null)
                {
                    ViewModel.Loaded(sender, e);
                }
            }
            catch (Exception logex)
            {
                // Failures from subscribing or from the view model's Loaded are logged at debug
                // level and swallowed, so loading the control does not throw.
                LogHelper.UILogger.Debug("new WebBrowserOverlay exception", logex);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ShellContentChangedEvent>().Unsubscribe(OnShellContentChanged);
            }
            if (ViewModel != null)
            {
                ViewModel.Unloaded(sender, e);
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The view model is told to cancel first, then the view tears down its own sign-in UI.
            ViewModel.CancelLogIn();
            CloseSignInRegion();
            
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion

        #region Method
        private void CloseSignInRegion()
        {
            LogHelper.UILogger.Debug("Start to CloseSignInRegion");
            // The lock serialises writes to cachedUIStatus with the write made from the browser's
            // DocumentCompleted handler.
            lock (this)
            {
                // Passing false explicitly, rather than null, records that the sign-in region is
                // no longer custom-opened; null would keep the earlier flag.
                cachedUIStatus.SaveUIStatus(Visibility.Collapsed, Visibility.Collapsed, false);
            }
            //
            //StopBrowserLoad
            if (wbo != null && wbo.WebBrowser != null)
            {
                //
                //hide
                SetWboBrowserVisiblity(Visibility.Collapsed);
                //
                //Stop load
                try
                {
                    LogHelper.UILogger.Debug(" wbo.WebBrowser.Stop()");
                    // Any exception from Stop is swallowed so the closing storyboard below still
                    // starts.
                    wbo.WebBrowser.Stop();
                }
                catch
                {

                }
            }
            //
            //Close Storyboard
            if (CloseLoginStoryboard != null)
            {
                // When this storyboard ends, CloseLoginStoryboard_Completed resizes the overlay
                // and refreshes the forward state.
                this.BeginStoryboard(CloseLoginStoryboard);
            }
            
        }

        private void SourceChangedStoryboard_Completed(object sender, EventArgs e)
        {
            if (wbo != null)
            {
                // The overlay is resized after the source-change animation so it matches the final
                // layout.
                wbo.AutoReSize();
            }
        }

        private void CloseLoginStoryboard_Completed(object sender, EventArgs e)
        {
            if (wbo != null) { wbo.AutoReSize(); }
            // After the close animation the view model recomputes whether the user can go forward.
            ViewModel.RefreshGoForwardStatus();
        }

        private void OnShellContentChanged(ShellContent obj)
        {

        }

        private void SetWboBrowserVisiblity(Visibility visibility)
        {
            if (wbo != null)
            {
                wbo.Visibility = visibility;
                // Resizing straight after the visibility change keeps the overlay's bounds in step
                // with whether it is shown.
                wbo.AutoReSize();
            }
        }
        #endregion

        #region WebBrowser
        /// <summary>
        /// Caches the UI status once the document has been loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            LogHelper.UILogger.Debug("received WebBrowser_DocumentCompleted");
            try
            {
                // Invoke blocks the calling thread until the action has run on the UI thread at
                // Background priority; exceptions raised by the dispatch are logged and swallowed.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        lock (this)
                        {
                            // Null leaves IsCustomOpenSignInRegion unchanged: if CloseSignInRegion
                            // had set it to false, it stays false while the browser becomes
                            // visible and the mask collapsed.
                            cachedUIStatus.SaveUIStatus(Visibility.Visible, Visibility.Collapsed, null);
                        }
                        // The cached status is applied only while the main window is visible;
                        // otherwise it stays in the cache.
                        if (Application.Current.MainWindow.Visibility == System.Windows.Visibility.Visible)
                        {
                            RestoreUIStatusByCache();
                        }
                        LogHelper.UILogger.Debug("docEvents_onreadystatechange complete.");
                    }));
            }
            catch (System.Exception ie)
            {
                LogHelper.UILogger.Debug("docEvents_onreadystatechange exception.", ie);
            }
        }

        /// <summary>
        /// fwb complete 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fwb_Navigated(object sender, System.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            LogHelper.UILogger.Debug("received fwb_Navigated");
            try
            {
                // Same pattern as DocumentCompleted: the resize runs on the UI thread because the
                // overlay is a WPF element.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (wbo != null)
                        {
                            wbo.AutoReSize();
                        }
                        LogHelper.UILogger.Debug("AutoReSize complete.");
                    }));
            }
            catch (System.Exception ie)
            {
                LogHelper.UILogger.Debug("AutoReSize exception.", ie);
            }
        }

        private void fwb_Navigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            LogHelper.UILogger.Debug("received fwb_Navigating");
            try
            {
                // Resizing on Navigating as well as Navigated keeps the overlay fitted across both
                // ends of a page change.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (wbo != null)
                        {
                            wbo.AutoReSize();
                        }
                        LogHelper.UILogger.Debug("AutoReSize complete.");
                    }));
            }
            catch (System.Exception ie)
            {
                LogHelper.UILogger.Debug("AutoReSize exception.", ie);
            }
        }

        private void WebBrowser_BeforeNewWindow(object sender, EventArgs e)
        {
            LogHelper.UILogger.Debug("WebBrowser_BeforeNewWindow");
            WebBrowserExtendedNavigatingEventArgs ee = e as WebBrowserExtendedNavigatingEventArgs;
            Uri uri;
            if (Uri.TryCreate(ee.Url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                // ShellExecute with the "open" verb hands the URL to the shell, so the page opens
                // outside this control.
                ShellAPI.ShellExecute(IntPtr.Zero, "open", uri.AbsoluteUri, "", "", ShellAPI.ShowCommands.SW_NORMAL);
            }
            else
            {
                LogHelper.UILogger.DebugFormat("WebBrowser_BeforeNewWindow ignored url: {0}", ee.Url);
            }
            // Cancel is set on both branches, so a new-window request never opens a window from
            // the embedded browser.
            ee.Cancel = true;
        }

        private void ViewModel_UINotification(object sender, OnlineStorgeUINotificationEventArgs args)
        {
            LogHelper.UILogger.DebugFormat("Received ViewModel notification, arg is: {0}", args.ToString());
            
        }

        private void ExecuteResult()
        {
            if (wbo == null || ViewModel.CurrentStorage == null) { return; }
            //
            if (String.Compare("BIU GoogleDrive Processing", wbo.WebBrowser.DocumentTitle, true) == 0)
            {
                //
                //already text
                return;
            }
            var str = wbo.WebBrowser.DocumentTitle.Trim();
            LogHelper.UILogger.DebugFormat("Start to ExecuteResult, DocumentTitle is: {0}", str);
            //
            switch (ViewModel.CurrentStorage.Type)
            {
                case BIUCore.Models.OnlineTarget.Dropbox:
                    if (str.Contains("Success"))
                    {
                        var code = OnlineStorageUtility.GetCodeFromQuery(str);
                        if (!String.IsNullOrEmpty(code))
                        {
                            wbo.WebBrowser.DocumentText = OnlineStorageUtility.GetProcessingHTML(BIUCore.Models.OnlineTarget.Dropbox);
                        }
                    }
                    break;
            }
        }
        #endregion

        #region UIStatus
        /// <summary>
        /// A snapshot of how the sign-in area should look: browser visibility, waiting-mask
        /// visibility, and a nullable flag for whether the region was opened by a custom action.
        /// </summary>
        class UIStatus
        {
            internal Visibility WebbrowserVisibility { get; set; }
            internal Visibility WaitingMaskVisibility { get; set; }
            internal bool? IsCustomOpenSignInRegion { get; set; }

            internal UIStatus()
            {
                WebbrowserVisibility = Visibility.Collapsed;
                WaitingMaskVisibility = Visibility.Visible;
                IsCustomOpenSignInRegion = false;
            }

            /// <summary>
            /// The two visibilities are always overwritten, while the flag changes only when a
            /// non-null value is passed.
            /// </summary>
            internal void SaveUIStatus(Visibility webbrowserVisibility, Visibility waitingMaskVisibility, bool? isCustomOpenSignInRegion = null)
            {
                this.WebbrowserVisibility = webbrowserVisibility;
                this.WaitingMaskVisibility = waitingMaskVisibility;
                if (isCustomOpenSignInRegion != null) { this.IsCustomOpenSignInRegion = isCustomOpenSignInRegion; }
            }
        }

        private void RestoreUIStatusByCache()
        {
        }
        #endregion

        #region ICleanup Members
        /// <summary>
        /// Cleans up the view and suppresses finalization.
        /// </summary>
        public void Cleanup()
        {
            // Runs the managed cleanup, then tells the GC to skip the finalizer since the work is
            // done.
            Cleanup(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the object pattern.
        /// </summary>
        /// <param name="isCleanup">Indicate whether need to cleanup managed resource.</param>
        protected virtual void Cleanup(bool isCleanup)
        {
            // If the object has been disposed or cleanup also be canceled, just return.
            if (_alreadyDisposed)
                return;
            // Clean managed resource if required.
            if (isCleanup)
            {
                //clean up controls.
                if (ViewModel != null)
                {
                    // The view model is cleaned up only on the explicit path, not from the
                    // finalizer, where other managed objects may already have been finalised.
                    ViewModel.Cleanup();
                }
            }

            // Set on both paths, so whichever call comes first is the only one that does work.
            _alreadyDisposed = true;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        /// <remarks>
        /// <para>Add the destructor to ensure cleanup method of the object will always be called.</para>
        /// <para>The C# Compiler translates the destructor code into the Object's Finalize method.</para>
        /// </remarks>
        ~OnlineStorageSelectionView()
        {
            // Passing false limits finalizer cleanup to marking the object disposed, without
            // touching the view model.
            Cleanup(false);
        }
        #endregion
    }
}
