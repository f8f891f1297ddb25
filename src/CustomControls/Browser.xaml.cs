using CefSharp;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace MisKuentas.CustomControls
{
    /// <summary>
    /// Shows the service's site in Chromium, signed in with the cookies of the script login.
    /// </summary>
    public partial class Browser : UserControl
    {
        public event EventHandler LogOut;

        public Browser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cookies go into Chromium's global cookie manager for the Servidormk address before
        /// the page is opened; a null url opens Servidormk itself.
        /// </summary>
        public void Start(CookieCollection cookies, string url = null)
        {
            var cookieManager = Cef.GetGlobalCookieManager();

            foreach (System.Net.Cookie cookie in cookies)
            {
                cookieManager.SetCookie(Urls.Servidormk, new CefSharp.Cookie()
                {
                    Name = cookie.Name,
                    Value = cookie.Value,
                    Domain = cookie.Domain,
                    Path = cookie.Path
                });
            }

            _chromium.Address = url ?? Urls.Servidormk;
        }

        private void ButtonLogOut_Click(object sender, RoutedEventArgs e)
        {
            LogOut?.Invoke(this, e);
        }
    }
}
