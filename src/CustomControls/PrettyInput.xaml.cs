/*
 * A WPF user control that shows either a plain text box or a password box next to an icon, chosen
 * by CustomType, with a placeholder text overlaid. CustomType and Placeholder are read only once,
 * in the Loaded handler, so they must be set before the control loads; later changes don't swap
 * the icon or the visible box. The key-up handler hides or shows the placeholder as the user
 * types, GetInputValue reads the active box, and ClearInput empties both boxes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MisKuentas.CustomControls
{
    public partial class PrettyInput : UserControl
    {
        public PrettyInput()
        {
            this.InitializeComponent();

            // Setup waits for Loaded so that property values assigned after construction are seen.
            this.Loaded += PrettyInput_Loaded;
        }

        public enum CustomTypeEnum
        {
            User,
            Password
        }

        public CustomTypeEnum CustomType { get; set; }

        public string Placeholder { get; set; }

        public string GetInputValue
        {
            get
            {
                // Only the box matching CustomType is read; text left in the other box is ignored.
                return this.CustomType == CustomTypeEnum.Password ? Password.Password : User.Text;
            }
        }

        private const string UserIconPath = "/Images/user.png";
        private const string PassIconPath = "/Images/key.png";

        public void ClearInput()
        {
            // Runs the clear synchronously through the dispatcher at Background priority, so it
            // waits behind pending higher-priority UI work. Clearing does not raise KeyUp, so the
            // hint is shown again here.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    this.Password.Password = "";
                    this.User.Text = "";
                    this._placeholder.Visibility = Visibility.Visible;
                }));
        }

        private void PrettyInput_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the box for the chosen type is made visible here; the other keeps its initial
            // visibility.
            switch (this.CustomType)
            {
                case CustomTypeEnum.User:
                    this.Icon.Source = new BitmapImage(new Uri(UserIconPath, UriKind.Relative));
                    this.User.Visibility = Visibility.Visible;
                    break;

                case CustomTypeEnum.Password:
                    this.Icon.Source = new BitmapImage(new Uri(PassIconPath, UriKind.Relative));
                    this.Password.Visibility = Visibility.Visible;
                    break;
            }

            // A null or empty Placeholder keeps whatever placeholder text the control already has.
            if (!String.IsNullOrEmpty(this.Placeholder))
            {
                this._placeholder.Text = this.Placeholder;
            }
        }

        private void Input_KeyUp(object sender, KeyEventArgs e)
        {
            string txt = null;

            // The sender is read as the box type that matches CustomType.
            switch (this.CustomType)
            {
                case CustomTypeEnum.User:
                    txt = (sender as TextBox).Text;
                    break;

                case CustomTypeEnum.Password:
                    txt = (sender as PasswordBox).Password;
                    break;
            }

            // The placeholder shows only while the box is empty, for example after the last
            // character is deleted.
            if (String.IsNullOrEmpty(txt))
            {
                this._placeholder.Visibility = Visibility.Visible;
            }
            else
            {
                this._placeholder.Visibility = Visibility.Collapsed;
            }
        }
    }
}
