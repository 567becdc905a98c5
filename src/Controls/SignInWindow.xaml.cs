/*
 * Runs the provider sign-in for one online storage target. A WebBrowser shows the provider's login
 * page, and an OnlineStorageHttpServer listens on localhost port 9999 on its own thread to catch
 * the OAuth redirect. An authorization code can come from the browser's LoadCompleted handler or
 * from the server's Callback, and either path hands it to the cloud's SetToken. The cloud then
 * raises Notify with BindCloud, which sets ButtonType to OK or Cancel and closes the window, so
 * callers read ButtonType after the dialog ends. The Back and Forward commands and the
 * IsCanBack/IsCanForward flags follow the browser's history.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using BackItUp.Infrastructure;
using BackItUp.Infrastructure.CommonUtility;
using BackItUp.Infrastructure.Events;
using BackItUp.Infrastructure.Interface;
using BackItUp.Infrastructure.EllemexAPIWrapper;
using BackItUp.Infrastructure.Services;
using BackItUp.Modules.Backup.Model;
using BIUCore.Cloud;
using BIUCore.Models;
using BackItUp.NLogger;
using BackItUp.Theme.CustomControl;
using Microsoft.Practices.Prism.Commands;
using mshtml;

namespace BackItUp.Modules.Backup.Controls
{
    public partial class SignInWindow : Window, IEllemexGuideTracking, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies Type and LoginUri, which are used for navigation, for the listener and in log
        /// messages; each parameterized constructor sets it.
        /// </summary>
        private OnlineStorage onlineStorage;
        /// <summary>
        /// Created by CreateServer when the window loads and stopped by DestroyServer when it
        /// unloads; its Callback is attached only while it exists.
        /// </summary>
        private OnlineStorageHttpServer httpServer;
        private Thread serverThread;

        private bool isCanBack = false;
        private bool isCanForward = false;
        /// <summary>
        /// Receives the authorization code through SetToken and reports the bind result through
        /// Notify; every handler checks it for null before use.
        /// </summary>
        private IMyCloud iCloud;

        private HTMLDocumentEvents2_Event documentEvents;

        #region Public property
        /// <summary>
        /// Dialog result for the caller: it is OK only after a successful BindCloud notification,
        /// and every other way of ending the window leaves it as Cancel.
        /// </summary>
        public CommonDialogButtonType ButtonType { get; private set; }

        /// <summary>
        /// Refreshed by WebBrowser_Navigated after each navigation; the setter raises
        /// PropertyChanged so the bound back control enables or disables itself.
        /// </summary>
        public bool IsCanBack
        {
            get { return isCanBack; }

            set
            {
                isCanBack = value;
                OnPropertyChanged("IsCanBack");
            }
        }

        public bool IsCanForward
        {
            get { return isCanForward; }

            set
            {
                isCanForward = value;
                OnPropertyChanged("IsCanForward");
            }
        }

        /// <summary>
        /// All three commands are created in the parameterless constructor, which both other
        /// constructors chain to.
        /// </summary>
        public ICommand CloseWindowCommand { get; set; }

        public ICommand GoBackCommand { get; set; }

        public ICommand GoForwardCommand { get; set; }
        #endregion

        #region Constructor
        public SignInWindow()
        {
            this.InitializeComponent();

            // Bindings in the window's XAML resolve against this instance, so they reach the
            // commands and navigation flags directly.
            this.DataContext = this;

            // Ownership is skipped when there is no application or main window, so the window can
            // still be built on its own.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                this.Owner = Application.Current.MainWindow;
            }
            CloseWindowCommand = new DelegateCommand(OnClose);
            GoBackCommand = new DelegateCommand(OnGoBack);
            GoForwardCommand = new DelegateCommand(OnGoForward);
        }

        /// <summary>
        /// Checks CanGoForward before navigating, and logs any browser exception instead of letting
        /// it escape the command.
        /// </summary>
        private void OnGoForward()
        {
            try
            {
                if (this.webBrowser.CanGoForward)
                {
                    this.webBrowser.GoForward();
                }
            }
            catch (Exception e)
            {
                LogHelper.UILogger.DebugFormat("OnGoForward exeception {0}", e);
            }
        }

        private void OnGoBack()
        {
            try
            {
                if (this.webBrowser.CanGoBack)
                {
                    this.webBrowser.GoBack();
                }
            }
            catch (Exception e)
            {
                LogHelper.UILogger.DebugFormat("OnGoBack exeception {0}", e);
            }
        }

        /// <summary>
        /// Uses the LoginUri already stored in the given OnlineStorage, with no lookup by target.
        /// </summary>
        public SignInWindow(OnlineStorage onlineStorage)
            : this()
        {
            this.onlineStorage = onlineStorage;
            this.iCloud = onlineStorage.Cloud;
            InitializeStyle();
        }

        public SignInWindow(OnlineTarget onlineTarget, IMyCloud cloud)
            : this()
        {
            // The login address is chosen below by target; a target outside the three cases keeps
            // whatever LoginUri the OnlineStorage constructor left.
            this.onlineStorage = new OnlineStorage(onlineTarget, cloud);

            switch (onlineTarget)
            {
                case OnlineTarget.GoogleDrive:
                    this.onlineStorage.LoginUri = OnlineStorageUtility.GetGoogleDriveLoginUri();
                    break;
                case OnlineTarget.Amazon:
                    this.onlineStorage.LoginUri = OnlineStorageUtility.GetAmazonLoginUri();
                    break;
                case OnlineTarget.OneDrive:
                    this.onlineStorage.LoginUri = OnlineStorageUtility.GetOneDriveLoginUri();
                    break;
            }

            this.iCloud = cloud;

            InitializeStyle();
        }
        #endregion

        #region Event process
        /// <summary>
        /// The order matters. Notify is hooked before the listener starts and the page loads, so
        /// the BindCloud result can't arrive unheard. The listener on 9999 is also up before the
        /// provider redirects to it. ButtonType starts as Cancel, so a close before a successful
        /// bind reports no sign-in.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeEvent();

            EllemexGuideHelper.Instance.Select(ContextOperationLevelOne, ContextOperationLevelTwo, ContextOperationLevelThree, ContextOperationLevelFour, ContextScreen, ContextError, ExtraMessage, ErrorMessage);

            if (this.iCloud != null)
            {
                this.iCloud.Notify += this.ICloud_Notify;
            }

            this.CreateServer();

            this.ButtonType = CommonDialogButtonType.Cancel;

            this.webBrowser.Navigated += WebBrowser_Navigated;

            this.webBrowser.LoadCompleted += WebBrowser_LoadCompleted;

            // This opens the login page, and everything after sign-in is driven by events: the
            // redirect, the server callback and the cloud's Notify.
            this.webBrowser.Navigate(this.onlineStorage.LoginUri);
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Only the redirect to the local listener is inspected, and other provider pages are
            // ignored. A null Uri yields null here, and the ?? turns it into false.
            if (e.Uri?.OriginalString.StartsWith("http://localhost:9999") ?? false)
            {
                // A provider-reported error closes the window with Cancel. Only an error-free
                // result goes on to read the code from the query.
                OAuthResult oAuthResult = OnlineStorageUtility.GetOAuthResult(e.Uri, this.onlineStorage.Type);
                if (oAuthResult.ErrorCode == OnlineStorageUtility.ErrorCode.None)
                {
                    string code = OnlineStorageUtility.GetCodeFromQuery(e.Uri?.OriginalString);
                    if (string.IsNullOrEmpty(code))
                    {
                        this.ButtonType = CommonDialogButtonType.Cancel;

                        LogHelper.UILogger.DebugFormat("Online type is {0}, Token is empty, login failed",
                                                        this.onlineStorage.Type.ToString());
                        CloseWindow();
                    }
                    else
                    {
                        // This does not close the window. It stays open until ICloud_Notify
                        // reports the BindCloud outcome.
                        this.iCloud?.SetToken(string.Empty, code.Trim());
                    }
                }
                else
                {
                    this.ButtonType = CommonDialogButtonType.Cancel;

                    LogHelper.UILogger.DebugFormat("Online type is {0}, response error during authorization ",
                                                    this.onlineStorage.Type.ToString());
                    CloseWindow();
                }
            }
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        private bool webBrowserChat_ContextMenuOpening(IHTMLEventObj pEvtObj)
        {
            return false;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            this.webBrowser.Navigated -= WebBrowser_Navigated;

            this.webBrowser.LoadCompleted -= WebBrowser_LoadCompleted;

            // A window closed before BindCloud arrived still holds the cloud's handler.
            if (this.iCloud != null)
            {
                this.iCloud.Notify -= this.ICloud_Notify;
            }

            this.DestroyServer();

            EllemexGuideHelper.SendEllemexGuideTracking(ViewController.Instance.CurrentView as IEllemexGuideTracking);
        }
        #endregion

        #region Private method
        private void InitializeStyle()
        {
            // The style is applied only when the application resources define it; otherwise the
            // window keeps its default look.
            if (Application.Current == null) return;
            if (!Application.Current.Resources.Contains("SignInWindowStyle")) return;
            this.Style = (Style)Application.Current.Resources["SignInWindowStyle"];
        }

        private void InitializeEvent()
        {
            try
            {
                // A missing template resource or a failed cast is caught below and logged, and a
                // template without "topborder" just returns, so the window simply cannot be
                // dragged.
                var template = (ControlTemplate)Application.Current.Resources["SignInWindowTemplate"];
                var topBorder = (Border)template.FindName("topborder", this);
                if (topBorder == null) return;
                
                // Lets the top border drag the window. WPF's DragMove throws
                // InvalidOperationException when the left mouse button is not down, which is
                // logged here.
                topBorder.MouseLeftButtonDown += (e, evt) => 
                {
                    try
                    {
                        DragMove();
                    }
                    catch (InvalidOperationException ioe)
                    {
                        LogHelper.UILogger.Error("DragMove exception", ioe);
                    }
                };
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.Error("InitializeEvent", ex);
            }
        }

        /// <summary>
        /// Bound to CloseWindowCommand; closing this way always reports Cancel.
        /// </summary>
        protected void OnClose()
        {
            this.ButtonType = CommonDialogButtonType.Cancel;
            this.Close();
        }

        private void CreateServer()
        {
            // Stops any earlier listener and detaches its handler before a new one is bound to
            // port 9999.
            this.DestroyServer();
            this.httpServer = new OnlineStorageHttpServer(9999, "/", this.onlineStorage.Type);
            this.httpServer.Callback += this.httpServer_Callback;
            // listen runs on its own thread so the UI thread is not blocked while waiting for the
            // redirect.
            this.serverThread = new Thread(this.httpServer.listen);
            this.serverThread.Start();
            this.serverThread.IsBackground = true;
        }

        private void DestroyServer()
        {
            if (this.httpServer != null)
            {
                // The listener is stopped before the handler is detached, and the field is then
                // nulled so a second call does nothing.
                this.httpServer.StopListen();
                this.httpServer.Callback -= this.httpServer_Callback;
                this.httpServer = null;
            }
        }

        /// <summary>
        /// Second route for the code: the request reaching the local listener. Closing goes through
        /// CloseWindow, which dispatches to the UI thread.
        /// </summary>
        private void httpServer_Callback(object sender, HttpServerEventArgs args)
        {
            // With no cloud there is nowhere to send a token, so the request is ignored and the
            // window stays open.
            if (this.iCloud == null) return;
            
            // An empty or missing code closes the window with Cancel; a non-empty one is trimmed
            // and passed to SetToken.
            string code = OnlineStorageUtility.GetCodeFromQuery(args.Query);

            LogHelper.UILogger.DebugFormat("Online type is {0}, Token is empty: {1}",
                                            args.StorageType.ToString(),
                                            string.IsNullOrEmpty(code));

            if (string.IsNullOrEmpty(code))
            {
                this.ButtonType = CommonDialogButtonType.Cancel;

                this.CloseWindow();
            }
            else
            {
                this.iCloud.SetToken(string.Empty, code.Trim());
            }
        }
        #endregion

        private void CloseWindow()
        {
            //make sure the control is in progress in UI thread
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => this.Close()));
        }

        private void ICloud_Notify(object sender, CloudNotifyEventArgs e)
        {
            if (e.OptType == CloudOperationType.BindCloud)
            {
                //stop reciving BindCloud msg after closing SignInWindow
                if (this.iCloud != null)
                {
                    this.iCloud.Notify -= this.ICloud_Notify;
                }
                // Only the BindCloud notification can set OK, and only when its arguments report
                // success.
                this.ButtonType = e.EvtArgs.IsSucceeded ? CommonDialogButtonType.OK : CommonDialogButtonType.Cancel;

                this.CloseWindow();
            }
        }

        #region Navigated method

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            try
            {
                // Reads the browser's history state after every navigation so the back and forward
                // bindings match the page being shown.
                this.IsCanBack = this.webBrowser.CanGoBack;
                this.IsCanForward = this.webBrowser.CanGoForward;
            }
            catch (Exception ex)
            {
                LogHelper.UILogger.DebugFormat("WebBrowser_Navigated exeception {0}", ex);
            }
        }

        #endregion
        #region EllemexTracking

        /// <summary>
        /// Fixed context values that Window_Loaded passes to EllemexGuideHelper.Select through the
        /// IEllemexGuideTracking members.
        /// </summary>
        public int ContextOperationLevelOne
        {
            get { return 2; }
        }

        public int ContextOperationLevelTwo
        {
            get { return 0; }
        }

        public int ContextOperationLevelThree
        {
            get { return 0; }
        }

        public int ContextOperationLevelFour
        {
            get { return 0; }
        }

        public int ContextScreen
        {
            get { return 10; }
        }

        public int ContextError
        {
            get { return 0; }
        }

        public string ExtraMessage
        {
            get { return string.Empty; }
        }

        public string ErrorMessage
        {
            get { return string.Empty; }
        }

        #endregion
        #region INotifyPropertyChanged members

        /// <summary>
        /// Event while changed some notify property value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property when a handler is attached; with no
        /// subscribers nothing is raised.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
