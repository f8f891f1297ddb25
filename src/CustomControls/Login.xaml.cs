/*
 * Collects a username and password, hands them to a private Session instance and turns that
 * session's outcome into events for the hosting window. A click validates both inputs and shows
 * the Loading element. The reply arrives later through the session's success or error handler,
 * which hides the indicator again. On success the inputs are emptied and the cookies are passed on
 * unchanged through LogedSuccessful; sign-up, password recovery and about clicks are only
 * forwarded as events.
 */
using MisKuentas.Models;
using MisKuentas.Session;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MisKuentas.CustomControls
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : UserControl
    {
        /// <summary>
        /// This instance is separate from any Session the host window creates, so its events reach
        /// only this control's handlers.
        /// </summary>
        private Session.Session session = new Session.Session();
        public event EventHandler<EventCookietArgs> LogedSuccessful;
        public event EventHandler SignUp;
        public event EventHandler RecoveryPass;
        public event EventHandler About;

        public Login()
        {
            InitializeComponent();
            session.LogedSuccessful += Session_LogedSuccessful;
            session.LogedError += Session_LogedError;
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            // Both fields must be non-empty; otherwise no request is sent and the indicator stays
            // hidden.
            if(string.IsNullOrEmpty(User.GetInputValue) || string.IsNullOrEmpty(Pass.GetInputValue))
            {
                MessageBox.Show("Complete sus datos por favor", "Alerta");
                return;
            }

            Loading.Visibility = Visibility.Visible;

            // The login result does not come back from this call; it comes later through
            // Session_LogedSuccessful or Session_LogedError.
            session.Login(new Models.User()
            {
                Username = User.GetInputValue,
                Password = Pass.GetInputValue
            });
        }

        private void Session_LogedError(object sender, Session.EventErrorArgs e)
        {
            HideLoading();
            MessageBox.Show(e.Message, "Alerta");
        }

        private void Session_LogedSuccessful(object sender, Session.EventCookietArgs e)
        {
            HideLoading();
            User.ClearInput();
            Pass.ClearInput();
            LogedSuccessful?.Invoke(this, e);
        }

        private void HideLoading()
        {
            // Session raises its events from task continuations, so the visibility change is
            // marshalled onto the control's UI thread.
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                Loading.Visibility = Visibility.Hidden;
            }));
        }

        private void _signUp_Click(object sender, RoutedEventArgs e)
        {
            SignUp?.Invoke(this, e);
        }

        private void _recoveryPass_Click(object sender, RoutedEventArgs e)
        {
            RecoveryPass?.Invoke(this, e);
        }

        private void _about_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            About?.Invoke(this, e);
        }
    }
}
