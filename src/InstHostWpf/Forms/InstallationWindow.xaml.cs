/*
 * Hosts the installer pages. The constructor fetches the shared instruction loader and builds the
 * page controller on this window, closing if either step fails. Closing asks for confirmation
 * except on the success and error pages, and the current page is paused while the dialog is open.
 * Confirming during an install or update keeps the window open and flags the installation page as
 * aborted; declining cancels the close. In silent hidden mode the window hides itself, or stays
 * minimised and off the taskbar.
 */
using InstHostWpf.Services;
using System;
using System.ComponentModel;
using System.Windows;

namespace InstHostWpf.Forms
{
    /// <summary>
    /// Logic for InstallationWindow.xaml
    /// </summary>
    public partial class InstallationWindow : Window
    {
        private PageControl control;
        public bool IsSuccessInstall { get; set; }
        private InstructionLoader instructionLoader;
        public AuthorizationService authorizationService;

        public InstallationWindow()
        {
            InitializeComponent();
            try
            {
                InstInterface.Logger.Write("初始化指令加载器");
                instructionLoader = InstructionLoader.GetInstance();
            }
            catch (Exception e)
            {
                InstInterface.Logger.Write("初始化指令加载器出错", e);
                Close();
            }
            try
            {
                InstInterface.Logger.Write("页面控制器初始化");
                control = new PageControl(this, this.Dispatcher);
            }
            catch (Exception e)
            {
                InstInterface.Logger.Write("页面控制器初始化错误：", e);
                Close();
            }
        }

        private void InstallationWindow_Closing(object sender, CancelEventArgs e)
        {
            if ((control.CurrentPageName == InstInterface.PageName.SuccessPage) || (control.CurrentPageName == InstInterface.PageName.ErrorPage))
            {
                return;
            }

            var isUninstall = false;
            if (InstructionLoader.GetInstance().product.Status == InstInterface.ProductInstructionStatusEnum.Delete)
            {
                isUninstall = true;
            }
            var window = new ExitConfirm(isUninstall)
            {
                Owner = this
            };
            control.CurrentPage.Pause();
            if (window.ShowDialog() == true)
            {
                // During install or update the window stays open, and the page is only flagged as
                // aborted by the user, which InstallProcessDone later reports as an interruption.
                // During removal, or on any other page, a confirmed close goes ahead.
                if ((control.CurrentPage is InstallationPage page) && (InstructionLoader.GetInstance().product.Status != InstInterface.ProductInstructionStatusEnum.Delete))
                {
                    InstInterface.Logger.Write("转为恢复安装模式");
                    page.IsAbortedByUser = true;
                    e.Cancel = true;
                }
            }
            else
            {
                e.Cancel = true;
            }

            // Resumes the page in every branch, including a cancelled close, so a paused install
            // thread is released.
            control.CurrentPage.Continue();
        }

        private void OnStateChanged(object sender, EventArgs args)
        {
            if (InstInterface.SilentInstallerService.IsSilentMode)
            {
                if (InstInterface.SilentInstallerService.IsHiddenWindow)
                {
                    Hide();
                }
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (InstInterface.SilentInstallerService.IsSilentMode && InstInterface.SilentInstallerService.IsHiddenWindow)
            {
                WindowState = WindowState.Minimized;
                ShowInTaskbar = false;
            }
        }
    }
}
