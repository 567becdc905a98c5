using System.Windows;
using System.Windows.Forms.Integration;

namespace BackItUp.Theme.CustomControl.WebBrowser
{
    /// <summary>
    /// A borderless window holding a Windows Forms browser, laid over a placement element of the
    /// application's window (a WPF element cannot draw over a hosted browser, a window can).
    /// </summary>
    public class WebBrowserOverlay : Window
    {
        private readonly FrameworkElement placementTarget;

        public WebBrowserOverlay(FrameworkElement placementTarget)
        {
            this.placementTarget = placementTarget;
            this.WebBrowser = new System.Windows.Forms.WebBrowser { ScriptErrorsSuppressed = true };
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.ShowInTaskbar = false;
            this.Content = new WindowsFormsHost { Child = this.WebBrowser };
            this.Owner = Window.GetWindow(placementTarget);
        }

        public System.Windows.Forms.WebBrowser WebBrowser { get; private set; }

        /// <summary>
        /// Moves and sizes the overlay onto its placement element.
        /// </summary>
        public void AutoReSize()
        {
            if (this.placementTarget == null || PresentationSource.FromVisual(this.placementTarget) == null)
            {
                return;
            }
            Point topLeft = this.placementTarget.PointToScreen(new Point(0, 0));
            Point bottomRight = this.placementTarget.PointToScreen(new Point(this.placementTarget.ActualWidth, this.placementTarget.ActualHeight));
            var source = PresentationSource.FromVisual(this.placementTarget);
            topLeft = source.CompositionTarget.TransformFromDevice.Transform(topLeft);
            bottomRight = source.CompositionTarget.TransformFromDevice.Transform(bottomRight);
            this.Left = topLeft.X;
            this.Top = topLeft.Y;
            this.Width = bottomRight.X - topLeft.X;
            this.Height = bottomRight.Y - topLeft.Y;
        }
    }
}
