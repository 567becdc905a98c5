using System.ComponentModel;

namespace BackItUp.Theme.CustomControl.WebBrowser
{
    /// <summary>
    /// A navigation of the overlay's browser to <see cref="Url"/>, which a handler may cancel.
    /// </summary>
    public class WebBrowserExtendedNavigatingEventArgs : CancelEventArgs
    {
        public WebBrowserExtendedNavigatingEventArgs(string url)
        {
            this.Url = url;
        }

        public string Url { get; private set; }
    }
}
