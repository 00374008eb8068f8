/*
 * Code-behind for a WPF Popup declared in XAML. Its constructor only loads that markup through
 * InitializeComponent and adds no further logic.
 */
using log4net;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Xps;
using System.Windows.Media.Effects;

namespace Dialog_API
{
    /// <summary>
    /// Interaction logic for InfoPopup.xaml
    /// </summary>
    public partial class InfoPopup : System.Windows.Controls.Primitives.Popup
    {
        public InfoPopup()
        {
            this.InitializeComponent();
        }
    }
}
