/*
 * Final wizard page. Prepare sets the title from the product name and version, worded for a
 * removal or an install. The finish button records a metric and shuts the application down with
 * exit code 0. IsWorkNeeded reports silent mode, and DoWork triggers the same handler as the
 * button.
 */
using InstHost;
using InstHostWpf.Services;
using InstInterface;
using System.Windows;
using System.Windows.Controls;

namespace InstHostWpf.Forms
{
    public partial class SuccessPage : Page, IPage
    {
        private PageControl control;

        public SuccessPage()
        {
            InitializeComponent();
            finishButton.Content = "完成";
        }

        public SuccessPage(PageControl control) : this()
        {
            this.control = control;
        }

        public bool IsWorkNeeded()
        {
            return SilentInstallerService.IsSilentMode;
        }

        public void DoWork()
        {
            // Dispatcher.Invoke runs the handler on the page's UI thread, so DoWork may be called
            // from another thread.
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
            var description = InstructionLoader.GetInstance().product.ProductDescription;
            title.Text = description.Name + " " + description.Version + (AppSettings.Instance.Uninstall ? " 已成功删除" : " 已成功安装");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MetricService.OpenPage();
            Application.Current.Shutdown(0);
        }
    }
}
