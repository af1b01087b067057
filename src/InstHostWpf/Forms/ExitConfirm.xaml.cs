/*
 * Modal confirmation asking whether to cancel installation or, in uninstall mode, uninstallation.
 * The click handler sets DialogResult to true, which closes a window opened with ShowDialog and
 * makes that call return true.
 */
using System.Windows;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для ExitConfirm.xaml
    /// </summary>
    public partial class ExitConfirm : Window
    {
        public ExitConfirm()
        {
            InitializeComponent();
            Question.Text = "您确定要取消安装进程吗？";
            YesButton.Content = "是";
            NoButton.Content = "否";
            Title = "CyneRex 安装程序";
        }

        public ExitConfirm(bool isUninstallMode = false) : this()
        {
            if (isUninstallMode)
                Question.Text = "您确定要取消程序卸载吗？";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
