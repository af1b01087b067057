/*
 * Code-behind for a user control that loads its XAML, then sets its label text in code.
 */
using System.Windows.Controls;

namespace InstHostWpf.Containers
{
    public partial class UpdateControl : UserControl
    {
        public UpdateControl()
        {
            InitializeComponent();
            UpdateLabel.Content = "升级";
        }
    }
}
