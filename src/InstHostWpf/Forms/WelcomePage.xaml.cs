/*
 * Welcome page of the installer wizard. It shows a title and a message built from the loaded
 * product's name and version. Its continue button moves the PageControl passed to the second
 * constructor on to the software inspection page. In silent mode the page reports work needed, and
 * DoWork replays that click on the UI thread, so the wizard advances without input. Pause,
 * Continue and Prepare do nothing.
 */
using InstHostWpf.Services;
using InstInterface;
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    public partial class WelcomePage : Page, IPage
    {
        private PageControl control;

        public WelcomePage()
        {
            InitializeComponent();
            continueButton.Content = "继续";
        }

        public WelcomePage(PageControl control) : this()
        {
            this.control = control;
            var description = InstructionLoader.GetInstance().product.ProductDescription;
            title.Text = "欢迎使用 " + description.Name + " 安装程序";
            messageLabel.Text = "安装程序将引导您完成 " + description.Name + " " + description.Version + " 的安装。点击“继续”开始。";
        }

        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public void DoWork()
        {
            Dispatcher.Invoke(() => Button_Click(this, new RoutedEventArgs()));
        }

        public void Pause()
        {
        }

        public void Continue()
        {
        }

        public void Prepare(object param = null)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            control.NextPage(PageName.SoftwareInspectionPage);
        }
    }
}
