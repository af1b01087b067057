/*
 * User control whose code-behind only sets the localized install label after the XAML is loaded.
 */
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для InstallGrid.xaml
    /// </summary>
    public partial class InstallGrid : UserControl
    {
        public InstallGrid()
        {
            InitializeComponent();
            InstallLabel.Content = "安装";
        }
    }
}
