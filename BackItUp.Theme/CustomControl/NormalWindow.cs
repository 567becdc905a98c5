using System;
using System.Windows;
using System.Windows.Interop;

namespace BackItUp.Theme.CustomControl
{
    /// <summary>
    /// Base of the application's dialogs. The title bar's close button (and Alt+F4) runs OnClose,
    /// which a dialog overrides to record its answer; Close() called from code does not run it.
    /// </summary>
    public class NormalWindow : Window
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        public NormalWindow()
        {
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            // Centred on the application's window while it is shown, else on the screen.
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner != null && owner.IsVisible)
            {
                this.Owner = owner;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// The dialog's commands can always run, as those of the view models.
        /// </summary>
        protected bool CanExcute()
        {
            return true;
        }

        protected bool CanExcute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Runs when the user closes the window from its title bar; closes it.
        /// </summary>
        protected virtual void OnClose()
        {
            this.Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = (HwndSource)PresentationSource.FromVisual(this);
            source.AddHook(this.WindowProc);
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && (wParam.ToInt64() & 0xFFF0) == SC_CLOSE)
            {
                handled = true;
                this.OnClose();
            }
            return IntPtr.Zero;
        }
    }
}
