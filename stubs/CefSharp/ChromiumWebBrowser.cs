// Stand-in for CefSharp's WPF browser: it renders no page, it shows the address it is sent to.
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl
    {
        private string address;

        public string Address
        {
            get => address;
            set
            {
                address = value;
                Content = value;
            }
        }
    }
}
