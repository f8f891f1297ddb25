/*
 * Decides at start-up between a silent login with stored credentials and the login form, and swaps
 * the form for the embedded browser once a session is established. Its own Session raises success
 * and error events from background tasks, so visibility and window-state changes go through the
 * Dispatcher. A success opens the browser with the received cookies and maximizes the window. A
 * failed silent login or a logout empties the stored credentials and returns to the login form in
 * a fixed, non-resizable phone-sized frame.
 */
using CefSharp;
using MisKuentas.CustomControls;
using MisKuentas.Models;
using MisKuentas.Session;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MisKuentas
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This is the size, in device-independent pixels, of the phone-sized frame used while the
        /// login form is shown.
        /// </summary>
        private const int WidthInitial = 375;
        private const int HeightInitial = 650;
        public UserControl Panel { get; set; }
        private static readonly string AccessFile;
        private Session.Session _session;

        static MainWindow()
        {
            AccessFile = $"{Directory.GetCurrentDirectory()}\\miskuentas.db";
        }

        public MainWindow()
        {
            _session = new Session.Session();

            InitializeComponent();

            _session.LogedSuccessful += _loginControl_LogedSuccessful;
            _session.LogedError += _session_LogedError;
        }

        private void SetWindowAsMobile()
        {
            // The window returns to a normal state first so the 375 by 650 size takes effect on
            // screen; NoResize keeps the frame fixed.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Height = HeightInitial;
                Application.Current.MainWindow.Width = WidthInitial;
                Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;
            }));
        }

        private void SetNormalWindow()
        {
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
                Application.Current.MainWindow.ResizeMode = ResizeMode.CanResize;
            }));
        }

        private void OpenBrowser(CookieCollection cookies, string url = null)
        {
            Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    _login.Visibility = Visibility.Hidden;
                    _browser.Visibility = Visibility.Visible;
                    // Start receives the cookies gathered for the site by Session.Login; the
                    // caller in this class leaves url null.
                    _browser.Start(cookies, url);
                }));

            SetNormalWindow();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The continuation runs off the UI thread, so reading the result and touching controls
            // is moved back through the Dispatcher. A stored session leads to a login without the
            // form, whose outcome arrives through the _session handlers; otherwise the form is
            // shown in the phone frame. Either way the Loading overlay is hidden.
            ExistSessionAsync().ContinueWith(existSession => {
                this.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (existSession.Result)
                        {
                            _session.Login();
                            SetNormalWindow();
                        }
                        else
                        {
                            _login.Visibility = Visibility.Visible;
                            SetWindowAsMobile();
                        }

                        Loading.Visibility = Visibility.Hidden;
                    })
                );
            });
        }

        /// <summary>
        /// With no await, this runs ExistSession synchronously and returns an already completed
        /// task.
        /// </summary>
        async Task<bool> ExistSessionAsync()
        {
            return _session.ExistSession();
        }

        private void _browser_LogOut(object sender, EventArgs e)
        {
            // This leaves an empty session file, which ExistSession treats as no session, so the
            // next start shows the form.
            _session.RemoveSession();

            this.Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    _login.Visibility = Visibility.Visible;
                    _browser.Visibility = Visibility.Hidden;
                })
            );

            SetWindowAsMobile();
        }

        private void _login_SignUp(object sender, EventArgs e)
        {
            // Urls.SignUp is handed to the shell, which opens it with the default handler for that
            // address.
            Process.Start(Urls.SignUp);
        }

        private void _login_RecoveryPass(object sender, EventArgs e)
        {
            Process.Start(Urls.RecoveryPassword);
        }

        /// <summary>
        /// A failed automatic login empties the stored credentials so the next start asks for them
        /// again, and shows the form in the phone frame.
        /// </summary>
        private void _session_LogedError(object sender, EventErrorArgs e)
        {
            this._session.RemoveSession();
            this.Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(() =>
                {
                    _login.Visibility = Visibility.Visible;
                })
            );

            SetWindowAsMobile();
        }

        private void _login_About(object sender, EventArgs e)
        {
            Process.Start(Urls.About);
        }

        /// <summary>
        /// Subscribed to this window's own Session (silent login at start) and to the Login
        /// control's success event (login on the form).
        /// </summary>
        private void _loginControl_LogedSuccessful(object sender, EventCookietArgs e)
        {
            OpenBrowser(e.Cookies);
        }
    }
}
