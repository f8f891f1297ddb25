using System.Windows.Controls;

namespace MisKuentas.CustomControls
{
    /// <summary>
    /// Overlay shown over the panel behind it while signing in.
    /// </summary>
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
