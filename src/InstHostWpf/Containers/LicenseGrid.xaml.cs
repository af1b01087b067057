/*
 * Code-behind for a user control whose content comes entirely from its XAML.
 */
using System.Windows.Controls;

namespace InstHostWpf.Containers
{
    public partial class LicenseGrid : UserControl
    {
        public LicenseGrid()
        {
            InitializeComponent();
        }
    }
}
