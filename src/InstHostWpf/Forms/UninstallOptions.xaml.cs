/*
 * Uninstall options page whose two check boxes decide whether removal also deletes user data from
 * AppData and the program directory. Prepare unchecks both boxes. The continue button copies the
 * choices into the shared product instruction, then opens the installation page.
 */
using InstHostWpf.Services;
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Логика взаимодействия для UninstallOptions.xaml
    /// </summary>
    public partial class UninstallOptions : Page, IPage
    {
        private PageControl control;

        public UninstallOptions()
        {
            InitializeComponent();
        }

        public UninstallOptions(PageControl control) : this()
        {
            this.control = control;
            title.Text = "删除参数";
            deleteAllCheck.Content = "已删除程序目录";
            deleteAllMessage.Text = "一些日志和设置还没有从程序目录中删除。如果你不需要这些数据，请选择这个选项。";
            deleteFromAppCheck.Content = "从AppData中删除用户数据";
            deleteFromAppDataMessage.Text = "几乎所有的程序设置都保存在AppData中。如果你不需要这些数据，请选择这个选项。";
            continueButton.Content = "继续";
        }

        public void Continue()
        {
        }

        public void DoWork()
        {
        }

        public bool IsWorkNeeded()
        {
            return false;
        }

        public void Pause()
        {
        }

        public void Prepare(object param = null)
        {
            deleteAllCheck.IsChecked = false;
            deleteFromAppCheck.IsChecked = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only checked boxes write to the instruction, and only true is written; an unchecked
            // box leaves whatever value the product already holds.
            if (deleteFromAppCheck.IsChecked == true)
            {
                InstructionLoader.GetInstance().product.UninstallIsDeleteFromAppData = true;
            }
            if (deleteAllCheck.IsChecked == true)
            {
                InstructionLoader.GetInstance().product.UninstallIsDeleteFromProgramFiles = true;
            }
            control.NextPage(InstInterface.PageName.InstallationPage);
        }
    }
}
