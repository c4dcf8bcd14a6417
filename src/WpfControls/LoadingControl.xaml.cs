using System.Windows.Controls;

namespace PritaLia.WpfControls
{
    /// <summary>
    /// The translucent overlay shown while the device works.
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            InitializeComponent();
        }
    }
}
